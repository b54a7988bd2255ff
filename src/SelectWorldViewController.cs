// The level editor's world selection screen.
public class SelectWorldViewController : ViewController
{
}
