/*
 * Compares fingerprint data held as Base64 strings, using the DPFP SDK's Verification. Verify
 * reads its first argument as an enrolled template and its second as a feature set. Identify tries
 * each stored entry in turn as the template.
 */
using System;
using DPFP;
using DPFP.Verification;
using IxriTec.Core;

namespace IxriTec.Aldario.DP.USBScanner
{
    public class DP_MatcherOnMemory : IMatcherOnMemory
    {

        /*
         * Matching
         */
        public bool Verify(string template1, string template2)
        {
            try
            {
                // Create the two template objects
                DPFP.Template template = new DPFP.Template();
                template.DeSerialize(Convert.FromBase64String(template1));

                DPFP.FeatureSet featureSet = new DPFP.FeatureSet();
                featureSet.DeSerialize(Convert.FromBase64String(template2));

                // Compare the two templates
                Verification.Result result = new Verification.Result();
                verificator.Verify(featureSet, template, ref result);

                return result.Verified;
            }
            catch 
            {
                // Bad Base64 or data the SDK rejects returns false, the same as a mismatch.
                return false;
            }
        }

        private Verification verificator = new Verification();

        public int Identify(string templateToIdentify, string[] templateDB)
        {
            for (int i = 0; i < templateDB.Length; i++)
            {
                // The stored entry is passed first because it is the template; for example, an
                // empty array returns -1.
                if (Verify(templateDB[i], templateToIdentify))
                {
                    return i;
                }
            }
            return -1; // not found
        }
    }
}
