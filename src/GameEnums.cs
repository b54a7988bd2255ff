// The game's shared enums.
public enum GameMode { Normal, Multiplayer, UserCreated, DailyChallenge }

public enum LevelSelectionType { Normal, Endless, DailyChallenge, UserCreated, UserCreatedNoAd, LevelEditorCreate, LevelEditorEdit }

public enum IdentifierType { Character, Ride }

public enum Sex { Male, Female }

public enum ChestType { Unknown, Time, Race, Bronze, Silver, Gold }

public enum PopupEventType { InstantBuyPopup, PreviewPopup }

// The daily challenge league the player races in.
public enum League { Bronze, Silver, Gold }
