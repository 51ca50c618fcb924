using UnityEngine.UI;

/// <summary>
/// The item buttons of the game screen (Rocket_Button, Splotch_Button, Mines_Button). A plain
/// Button: TGame_Manger adds its own onClick listeners.
/// </summary>
public class TButton : Button {
}
