/*
 * Creates device driver objects from plugin assemblies. ReloadDeviceTypes, which both constructors
 * run, loads each listed assembly and maps each type that carries DriverNameAttribute, and passes
 * the optional TypeMatch filter, to its driver name in deviceTypeDic. GetDevice looks the driver
 * name up and creates an instance with Activator. It then connects the instance if it is an
 * INetDevice, or checks IsAlive if it is only an IAvailableDevice, and returns null when any step
 * fails. Setting FilePaths discards the map, so ReloadDeviceTypes must run again before GetDevice
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace IxriTec.Core
{
    public class DeviceFactory
    {
        /// <summary>
        /// Optional filter applied to each attributed type while loading. A false result leaves the
        /// type out of deviceTypeDic.
        /// </summary>
        public delegate bool TypeMatch(Type type);

        private TraceSource tracer = new TraceSource("IxriTecCore");

        /// <summary>
        /// Maps driver name to device type, compared case-sensitively. It is null between setting
        /// FilePaths and the next ReloadDeviceTypes call.
        /// </summary>
        public Dictionary<string,Type> deviceTypeDic;
        private StringCollection filePaths;
        private TypeMatch typeMatch;

        public DeviceFactory(StringCollection filePaths)
        {
            this.filePaths = filePaths;
            this.typeMatch = null;
            ReloadDeviceTypes();
            tracer.TraceInformation("DeviceFactory.ctor(...)");
        }

        public DeviceFactory(StringCollection filePaths, TypeMatch typeMatch)
        {
            this.filePaths = filePaths;
            this.typeMatch = typeMatch;
            ReloadDeviceTypes();
            tracer.TraceInformation("DeviceFactory.ctor(...)");
        }

        /// <summary>
        /// Parameters missing from the handler come back as null. A null driver name makes the
        /// dictionary lookup throw instead of returning null.
        /// </summary>
        public IDevice GetDevice(ConnectionStringHandler handler)
        {
            return GetDevice(handler[ConnectionStringHandler.PARAM_NAME_DRIVER], handler[ConnectionStringHandler.PARAM_NAME_IP], handler[ConnectionStringHandler.PARAM_NAME_PORT]);
        }

        public IDevice GetDevice(string driverName, string ip, string port)
        {
            tracer.TraceInformation("DeviceFactory.GetDevice(driver={0}, ip={1}, port={2})", driverName, ip, port);
            Type type;

            if (!deviceTypeDic.TryGetValue(driverName, out type))
            {
                tracer.TraceInformation("DeviceFactory.GetDevice(...) error: Driver not found");
                return null;
            }

            // A network device needs an IP before anything is created. A port, when given, must
            // parse as a long, or long.Parse throws.
            bool isNet = typeof(INetDevice).IsAssignableFrom(type);

            if (isNet && ip == null)
            {
                tracer.TraceInformation("DeviceFactory.GetDevice(...) error: Device is INetDevice and parameter IP is null");
                return null;
            }

            // The type needs a public parameterless constructor. Non-network devices are returned
            // without being connected, and those that implement IAvailableDevice are dropped when
            // IsAlive returns false.
            IDevice device = Activator.CreateInstance(type) as IDevice;

            if (isNet)
            {
                if (port != null)
                    (device as INetDevice).Connect(ip, long.Parse(port));
                else
                    (device as INetDevice).Connect(ip);
            }
            else
            {
                bool isAvailable = typeof(IAvailableDevice).IsAssignableFrom(type);
                if (isAvailable)
                {
                    if (!(device as IAvailableDevice).IsAlive())
                        return null;
                }
            }

            return device;
        }

        public StringCollection FilePaths
        {
            set
            {
                filePaths = value;
                deviceTypeDic = null;
            }
        }

        public void ReloadDeviceTypes()
        {
            tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes(): Begins with {0} paths...", filePaths.Count);

            if (deviceTypeDic == null)
                deviceTypeDic = new Dictionary<string, Type>();
            else
                deviceTypeDic.Clear();

            foreach (string filePath in filePaths)
            {
                try
                {
                    // Only the file name without its extension is used, so Assembly.Load resolves
                    // it by assembly name and any directory in the path is ignored. For example,
                    // "plugins/Foo.dll" loads "Foo".
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes(): Loading {0}...", fileName);
                    Assembly assembly = Assembly.Load(fileName);

                    if (assembly == null)
                    {
                        tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes(): --> Failed loading {0}...", fileName);
                        continue;
                    }

                    tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes(): --> Looping throught types found...");

                    foreach (Type type in assembly.GetTypes())
                    {
                        // DriverNameAttribute is declared as not inherited, so only types that
                        // carry it themselves are registered.
                        object[] attrs = type.GetCustomAttributes(typeof(DriverNameAttribute), true);
                        if (attrs == null || attrs.Length == 0)
                        {
                            tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes():   --> Type {0} has not DriverName attribute", type.Name);
                            continue;
                        }

                        DriverNameAttribute attr = attrs[0] as DriverNameAttribute;
                        string driverName = attr.Name;

                        tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes():   --> Type {0} HAS DriverName attribute. Matching others constraints...", type.Name);

                        if (typeMatch != null)
                        {
                            if (!typeMatch(type))
                                continue;
                        }

                        tracer.TraceInformation("DeviceFactory.ReloadDeviceTypes():     --> Success, driver name: {0}", driverName);

                        // A second type with the same driver name makes Add throw. The general
                        // catch below logs it and skips the rest of that assembly's types, keeping
                        // the ones already added.
                        deviceTypeDic.Add(driverName, type);
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // GetTypes fails as a whole when some types cannot load, so each loader error
                    // is joined into one trace entry. After any failure the loop goes on to the
                    // next path.
                    StringBuilder sb = new StringBuilder();

                    foreach (Exception exSub in ex.LoaderExceptions)
                        sb.AppendLine(exSub.ToString());

                    tracer.TraceEvent(TraceEventType.Error, 0, "DeviceFactory.ReloadDeviceTypes(): Error {0}, loader exceptions: {1}", ex.ToString(), sb.ToString());
                }
                catch (Exception ex)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "DeviceFactory.ReloadDeviceTypes(): Error {0}", ex.ToString());
                }
            }
        }
    }
}
