namespace GarraRel.Utility.Interfaces
{
    /**
     * This interface is mainly for encapsulating OnGUI drawing calls.
     **/
    public interface IGuiDrawable
    {
        /// <summary>
        /// Implementers do their drawing here, and a caller forwards Unity's OnGUI event to it.
        /// </summary>
        void OnGUI();
    }
}
