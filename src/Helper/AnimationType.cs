/*
 * Enum naming six animation kinds a caller can choose between by value.
 */
using Xamarin.Forms;


namespace ZenreVo.Helper
{
    public enum AnimationType
    {
        Fade,
        FlipHorizontal,
        FlipVertical,
        Rotate,
        Scale,
        Shake,
    }
   
}
