/*
 * Two parameterless callbacks: one for being aimed at, one for losing the aim.
 */
namespace VRHands
{
    public interface IBeAimedBehaviour
    {
        void OnBeAimed();
        void OnLostAimed();
    }
}
