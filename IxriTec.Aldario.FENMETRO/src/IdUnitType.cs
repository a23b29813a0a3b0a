/*
 * Enumerates identification unit kinds; Fingerprint, value zero, is the only member.
 */
namespace IxriTec.Aldario.FENMETRO
{
    public enum IdUnitType
    {
        Fingerprint = 0,
    };
}
