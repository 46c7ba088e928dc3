// Stand-in for NGUI (outside code): UISlider, a progress bar the player can drag. Written from the
// callers, which use only what UIProgressBar has.
public class UISlider : UIProgressBar
{
}
