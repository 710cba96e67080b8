using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions: the Gameplay map of the input actions asset, on a gamepad.
/// </summary>
public class PlayerControls
{
    public GameplayActions Gameplay { get; } = new GameplayActions();

    /// <summary>
    /// One action per name; the comment after each gives its gamepad binding.
    /// </summary>
    public class GameplayActions
    {
        public InputAction Move = new InputAction("Move");             // left stick
        public InputAction Move2 = new InputAction("Move2");           // right stick
        public InputAction Click = new InputAction("Click");           // south button
        public InputAction Undo = new InputAction("Undo");             // west button
        public InputAction Reset = new InputAction("Reset");           // north button
        public InputAction Back = new InputAction("Back");             // east button
        public InputAction Special = new InputAction("Special");       // select button
        public InputAction NextWorld = new InputAction("NextWorld");   // right bumper
        public InputAction PrevWorld = new InputAction("PrevWorld");   // left bumper
        public InputAction ArrowUp = new InputAction("ArrowUp");       // d-pad up
        public InputAction ArrowDown = new InputAction("ArrowDown");   // d-pad down
        public InputAction ArrowRight = new InputAction("ArrowRight"); // d-pad right
        public InputAction ArrowLeft = new InputAction("ArrowLeft");   // d-pad left
        public InputAction NextLevel = new InputAction("NextLevel");   // right trigger
        public InputAction PrevLevel = new InputAction("PrevLevel");   // left trigger
        public InputAction NextHint = new InputAction("NextHint");     // start button

        public void Enable()
        {
            foreach (InputAction action in new[] { Move, Move2, Click, Undo, Reset, Back, Special, NextWorld, PrevWorld,
                ArrowUp, ArrowDown, ArrowRight, ArrowLeft, NextLevel, PrevLevel, NextHint })
            {
                action.Enable();
            }
        }
    }
}
