// The game's own enums, with the values that its scripts name.
global using State = GameManager.State;

public enum GameModes { Classic }
public enum PlayModes { Defense, Skirmish, Mayhem }
public enum Versus { Computer, Human }
public enum Quality { GoodComputer }
public enum Speed { Normal }
public enum SkinPacks { BlueRed }
public enum VisualFeatures { Normal }
public enum Difficulty { Chicken }
public enum WinState { None }
public enum UnitColors { }
