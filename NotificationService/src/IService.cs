using System.ServiceModel;

namespace NotificationService
{
  /// <summary>
  /// The operation contract for notification service: consists in attach to notifications and dettach from when not required anymore
  /// </summary>
  [ServiceContract(Name = "IServiceOf_Notification")]
  public interface IService<NotificationType>
  {
    /// <summary>
    /// Called by the client to notify the server that for this specific notification she/he is attaching (to receive notifications)
    /// </summary>
    /// <returns> true if successful; false if not </returns>
    [OperationContract]
    bool AttachFor (NotificationType[] notifs);

    /// <summary>
    /// Called by the client to notify the server that for this specific notification she/he is dettaching from (not any more interested in receiving notifications)
    /// </summary>
    [OperationContract]
    void DettachFor (NotificationType[] notifs);

    /// <summary>
    /// Called by the client to notify the server that for all the notifications (previously registered to, by its own) she/he is dettaching from (not any more interested in receiving notifications)
    /// </summary>
    [OperationContract]
    void DettachForAll();

    /// <summary>
    /// Called by the client to notify the sever that this client wants to get all the notifications solely. 
    /// If success, it will receive all notifications, while other attached clients will never be notified.
    /// </summary>
    /// <returns>true, if success; false if not (other client already disabled the other clients notifications)</returns>
    [OperationContract]
    bool DisableNotificationsForOthers();


    /// <summary>
    /// Called by the client to notify the sever that this client wants reenable the other clients for notifications
    /// </summary>
    [OperationContract]
    void EnableNotificationsForOthers();
  }
}
