/*
 * The drawing styles UiButton chooses between. Normal and Play are the launcher's framed and shield
 * buttons, Minimize and Close its window buttons; Toggle, Previous and Next are the options
 * dialog's controls.
 */
namespace MuLauncher
{
    enum UiButtonKind
    {
        Normal,
        Play,
        Toggle,
        Minimize,
        Close,
        Previous,
        Next
    }
}
