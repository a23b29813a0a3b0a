/*
 * Compares fingerprint templates passed as Base64 strings using one Suprema UFMatcher, which the
 * constructor creates and every call reuses. Verify decodes both strings and matches them one to
 * one. Identify decodes a probe and a list and searches the list. Any matcher status other than OK
 * counts as no match: Verify returns false and Identify returns -1.
 */
using System;

using IxriTec.Core;

using SUPREMA = Suprema;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Suprema {
	public class Suprema_Matcher : IMatcherOnMemory {
		private SUPREMA.UFMatcher matcher;

		public Suprema_Matcher() {
			matcher = new SUPREMA.UFMatcher();
		}
		public Boolean Verify(String template1, String template2) {
			var t1 = Convert.FromBase64String(template1);
			var t2 = Convert.FromBase64String(template2);
			Boolean matched;
			var sts = matcher.Verify(t1, t1.Length, t2, t2.Length, out matched);
			return sts == SUPREMA.UFM_STATUS.OK && matched;
		}
		public int Identify(String templateToIdentify, String[] templateDB) {
			int ret = -1;

			//Convert the verified template
			var template = Convert.FromBase64String(templateToIdentify);

			//Convert each record
			var arrTempsDB = new byte[templateDB.Length][];
			// arrTempSizes lines up with arrTempsDB by index, so the matchedIndex that comes back
			// is a position in templateDB.
			var arrTempSizes = new int[templateDB.Length];
			for(int i=0;i<templateDB.Length;i++) {
				arrTempsDB[i] = Convert.FromBase64String(templateDB[i]);
				arrTempSizes[i] = arrTempsDB[i].Length;
			}

			//Call Identify
			int security = 0;
			int matchedIndex;
			SUPREMA.UFM_STATUS sts = matcher.Identify(template, template.Length, arrTempsDB, arrTempSizes, arrTempsDB.Length, security, out matchedIndex);
			if (sts == SUPREMA.UFM_STATUS.OK) ret = matchedIndex;

			return ret;
		}
	}
}
