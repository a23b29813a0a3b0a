using System;
using System.Diagnostics;

using IxriTec.Core;
using IxriTec.Aldario.DP.USBScanner;

using System.Data.Common;
using System.Data.SQLite;

namespace IxriTec.Aldario.FENMETRO.VTImpl.DP
{
  /// <summary>
  /// This class implements the VTImplBase abstract class for Digital Persona readers. It defines the storeDevice, 
  /// the matcherUsingDevice and the scanDevice fields to the corresponding classes.
  /// The storeDevice uses a VT_StoreDevice object connected to the SQLite database. The Configure() method initialize
  /// these objects.
  /// </summary>
  [DriverName("dp")]
  class VTImplDP : VTImplBase
  {
    /// <summary>
    /// This methods completes the creation of the VTImplDP object by assigning values to its fields: the IStoreDevice 
    /// and IMatcherUsingDevice members are set as a new DP_StoreDevice object.
    /// </summary>
    /// <param name="newConn">Connection to the SOLMEVIKStore database.</param>
    /// <param name="newInfo">VTInfo object for the VTImplDP class. It must have at least the "driver" parameter with 
    /// the value defined by the DriverName attribute in the VTImplDP class (driver = "dp").</param>
    /// <returns>TRUE if the initialization process is successful. FALSE otherwise.</returns>
    protected override bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo)
    {
      // A new trace source is created on each call; its listeners come from application
      // configuration under this name.
      TraceSource newTrace = new TraceSource("IxriTecAldario_FENMETRO_VTImplDP");
      try
      {
        newTrace.TraceInformation("VTImplDP.Configure: Setting values {0}...", newInfo.driver);
        
        this.conn = newConn;
        this.info = newInfo;

        newTrace.TraceInformation("VTImplDP.Configure: Creating storage device...");
        // One object serves as both store and matcher, so matching reads the same users and
        // templates that storage writes.
        DP_StoreDevice dpStoreDevice = new DP_StoreDevice(this.conn, newInfo);
        this.storeDevice = dpStoreDevice;
        this.matcherUsingDevice = dpStoreDevice;

        newTrace.TraceInformation("VTImplDP.Configure: Creating USB scanner...");
        this.scanDevice = new ScannerDevice();

        // The base configuration runs only after conn, info and all three devices are set; if any
        // earlier step throws, it is skipped and the method returns false.
        base.ConfigureBase(newConn, newInfo);

        newTrace.TraceInformation("VTImplDP.Configure: End configuration");
        return true;
      }
      catch (Exception ex)
      {
        // Any exception, including from the base call, is logged and turned into a false return
        // instead of being rethrown.
        newTrace.TraceEvent(TraceEventType.Error, 0, "VTImplDP.Configure({0}) error: {1}", newInfo.driver, ex.ToString());
        return false;
      }
    }

  };

  /// <summary>
  /// This class implements a store and matcher device for Digital Persona readers. It delegates storage to a
  /// VT_StoreDevice and matching to a VT_StoreMatcher that uses a DP_MatcherOnMemory.
  /// </summary>
  class DP_StoreDevice : IStoreDevice, IMatcherUsingDevice
  {
    /// <summary>
    /// All storage calls in this class go straight to this object and add no logic of their own.
    /// </summary>
    private VT_StoreDevice storeDevice;
    private VT_StoreMatcher storeMatcher;

    public DP_StoreDevice(SQLiteConnection newConn, VTInfo newInfo)
    {
      // Templates are stored in the DP format; the matcher below reads them through this
      // same store.
      this.storeDevice = new VT_StoreDevice(newConn, FingerprintFormat.DP);
      // Matching runs in memory against templates read from the store, not on the reader hardware.
      this.storeMatcher = new VT_StoreMatcher(this.storeDevice, new Aldario.DP.USBScanner.DP_MatcherOnMemory());
    }

    public User GetUser(string _id)
    {
      return storeDevice.GetUser(_id);
    }

    public User[] GetUsers()
    {
      return storeDevice.GetUsers();
    }

    public void CreateUser(User _user, Fingerprints[] _fingers)
    {
      storeDevice.CreateUser(_user, _fingers);
    }

    public void CreateUsers(User[] _user, Fingerprints[][] _fingers)
    {
      storeDevice.CreateUsers(_user, _fingers);
    }

    //Borra a un usuario por su id y regresa verdadero al finalizar la operacion.
    public bool DeleteUser(string _id)
    {
      return storeDevice.DeleteUser(_id);
    }

    //Borra a todos los usuarios de forma masiva regresando verdadero al finalizar la operacion.
    public bool DeleteAllUsers()
    {
      return storeDevice.DeleteAllUsers();
    }

    //Retorna todos los horarios en un arreglo de tipo Schedule.
    public Schedule[] GetSchedules()
    {
      return storeDevice.GetSchedules();
    }

    //Crea un horario
    public void CreateSchedule(Schedule _schedule)
    {
      storeDevice.CreateSchedule(_schedule);
    }

    //Borra a un horario por su identificador Id.
    public void DeleteSchedule(long _id)
    {
      storeDevice.DeleteSchedule(_id);
    }

    //Borra todos los horarios de forma masiva.
    public void DeleteAllSchedules()
    {
      storeDevice.DeleteAllSchedules();
    }

    //Asigna un horario a un usuario, usa el Id del usuario y el Id del horario.
    public void SetUserSchedule(string _idUser, long _idSchedule)
    {
      storeDevice.SetUserSchedule(_idUser, _idSchedule);
    }

    //Obtine el horario actual de un usuario.
    public long GetUserSchedule(string _idUser)
    {
      return storeDevice.GetUserSchedule(_idUser);
    }

    //Obtine los datos biometricos de un usuario en especifico.
    public Fingerprints[] GetUserFingerprints(string _idUser)
    {
      return storeDevice.GetUserFingerprints(_idUser);
    }

    public int GetUsersCapacity()
    {
      return storeDevice.GetUsersCapacity();
    }

    public int GetTemplatesCapacity()
    {
      return storeDevice.GetTemplatesCapacity();
    }

    public int GetUsersCount()
    {
      return storeDevice.GetUsersCount();
    }

    public int GetTemplatesCount()
    {
      return storeDevice.GetTemplatesCount();
    }


    /// <summary>
    /// Verifies a template against a user
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="template"></param>
    /// <returns>The result of the store matcher's verification</returns>
    public bool Verify(string userId, string template)
    {
      // Only the template is compared against the stored fingerprints of the given user.
      return storeMatcher.Verify(userId, template);
    }

    /// <summary>
    /// Identify the right userID
    /// </summary>
    /// <param name="template"></param>
    /// <returns>The userId if have a match</returns>
    public string Identify(string template)
    {
      // Passes through whatever the store matcher returns when no user matches.
      return storeMatcher.Identify(template);
    }
  }


}
