/*
 * Enumerates fingerprint template formats; store reads filter by each member's name string.
 */
namespace IxriTec.Aldario.FENMETRO
{
    public enum FingerprintFormat
    {
        SupremaUFS = 0,
        ZK = 1,
        DP = 2,
        Verifinger = 3
    };
}
