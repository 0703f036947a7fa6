/*
 * Choices for which effect the optimizer applies and which stored frame image it loads.
 */
namespace TORLANEX.ImageOptimizer.NET
{
    public enum SpecialEffect
    {
        None,
        FadeAround,
        PutInFrame,
        Shadow
    }
    public enum FrameType
    {
        None,
        Frame1,
        Frame2,
        Frame3
    }    
}
