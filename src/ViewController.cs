using UnityEngine;

// One screen of the menu; the navigation controller that pushed it shows and hides it.
public class ViewController : MonoBehaviour
{
	public NavigationController NavigationController { get; set; }
}
