/*
 * Declares an empty internal class with no members in this namespace.
 */
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Suprema {
	class Suprema_Database {
	}
}
