/*
 * Declares activation and deactivation, each with its own preceding Pre step.
 */
namespace GarraRel.Utility.Interfaces
{
    public interface IActivatable
    {
        void PreActivate();

        void Activate();

        void PreDeactivate();

        void Deactivate();
    }
}
