/*
 * Contract for objects that can be released through CleanUp and prepared again through Init.
 */
namespace Draviza.Piro.ViewModels
{
    public interface ICleanupable
    {
        void CleanUp();
        void Init();
    }
}
