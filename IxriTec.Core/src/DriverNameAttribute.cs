/*
 * Marks a device class with the driver name under which DeviceFactory registers it. Each class may
 * have one, and subclasses do not inherit it.
 */
namespace IxriTec.Core
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DriverNameAttribute : System.Attribute
    {
        private string name;

        public DriverNameAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }
    }
}
