// Stand-in for the particle system enums of UnityEngine (Unity is not available here).
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        Custom = 2
    }

    /// <summary>
    /// Unity also has StopEmitting = 1, which is missing here.
    /// </summary>
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1
    }

    public enum ParticleSystemStopAction
    {
        None = 0
    }

    public enum ParticleSystemCullingMode
    {
        Automatic = 0,
        AlwaysSimulate = 3
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Mesh = 4
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3
    }
}
