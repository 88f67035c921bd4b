/*
 * Car model ids with Unknown at 0, so a default-initialised value reads as Unknown.
 */
namespace JalmeVia
{
    public enum ECarModel
    {
        Unknown = 0,
        Octane,
        Dominus,
    }
}
