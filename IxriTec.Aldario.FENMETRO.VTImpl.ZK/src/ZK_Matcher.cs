/*
 * Adapts a ZKFPEngX engine to in-memory template matching.
 */
namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK {
  using Core;

  using ZKFPEngXControl;

  internal class ZK_Matcher : IMatcherOnMemory, IDevice {
    private ZKFPEngX engine;

    public ZK_Matcher(ZKFPEngX engine) {
      this.engine = engine;
    }

    public bool Verify(string template1, string template2) {
      bool regChanged = false;

      // template2 is passed by ref, so any change the engine makes to it stays inside this method;
      // regChanged is discarded.
      return engine.VerFingerFromStr(ref template2, template1, false, ref regChanged);
    }

    /// <summary>
    /// Returns the index of the first match, or -1 when nothing matches or the array is empty.
    /// </summary>
    public int Identify(string templateToIdentify, string[] templateDB) {
      for (int i = 0; i < templateDB.Length; i++) {
        if (Verify(templateToIdentify, templateDB[i])) {
          return i;
        }
      }

      return -1;
    }
  }
}
