using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;

namespace NotificationService
{
  /// <summary>
  /// Enumerate que identifica o tipo de operação que ocorreu na lista de clientes,
  /// para permitir que um servidor de WCF identifique (nos seus canais de notificações) se um cliente
  /// 1) se conectou;
  /// ou
  /// 2) se desconectou.
  /// </summary>
  public enum ClientChangeType
  {
    Attach,
    Detach
  }

  /// <summary>
  /// ServantBase implements the functionality offered by all classes implementing WCF operation contracts for servers/services:
  /// it allows clients to attach/detach themselves for notifications.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public abstract class ServantBase<NotificationType, NotificationClientType> : IService<NotificationType>
  {
    /// <summary>
    /// Class that keeps track of one client:
    ///   the one that uses a client WCF service instance (connection) (and its corresponding channel) to get notification from this server-implementing instance.
    /// </summary>
    public class ClientInfo
    {
      private NotificationClientType callback;
      private IContextChannel channel; // the channel that encapsulates the connection to a client: because we use duplex contracts

      public int NotifsCount; // a counter of the number of notifications this client is attached to, to be used when the client is connected/disconnected    
      private static int instancesCount = 0;
      /// <summary>
      /// ID number for each instance created during the application (useful for debugging logging purposes)
      /// </summary>
      public readonly int Id;

      public ClientInfo(NotificationClientType callback, IContextChannel channel)
      {
        this.callback = callback;
        this.channel = channel;
        this.NotifsCount = 0;
        // ++ on a static field is not atomic. Under concurrent construction, two instances can end
        // up with the same Id, which only affects traces.
        Id = ++instancesCount;

      }
      public NotificationClientType Callback { get { return callback; } }
      public IContextChannel Channel { get { return channel; } }
      public override string ToString()
      {
        return String.Format("ClientInfo[Id={0}, RemoteAddress={1}]", Id, channel.RemoteAddress);
      }
    }
    /// <summary>
    /// Class that keeps track of one change in the list of clients: (attach or detach (event type) of one client, concerning a set of notifications 
    /// </summary>
    public class ClientChangeInfo
    {
      public readonly ClientChangeType ChangeType; // whether the client attached or detached
      public readonly ClientInfo ClientInfo; // the client that changed
      public readonly NotificationType[] Notifications; // the list of notifications concerned by the change

      public ClientChangeInfo(ClientChangeType changeType, ClientInfo clientInfo, NotificationType[] notifs)
      {
        this.ChangeType = changeType;
        this.ClientInfo = clientInfo;
        this.Notifications = notifs;
      }
    }


    TraceSource tracer = new TraceSource("NotificationService");

    // Lists of clients that attached to the service in order to be notified (by a list of notifications concerning them) 
    private List<ClientInfo> clients;
    private Dictionary<NotificationType, List<ClientInfo>> clientsByNotif;

    // To make the connected client to "steal" the notifications from the other clients (the client callback function will be called exclusively):
    // Useful for try&see mode for single users (of, e.g., data received by a sensor)
    //  DisableNotificationsForOthers() and EnableNotificationsForOthers()
    private ClientInfo clientToOnlyNotifs;

    // Guards the lists and clientToOnlyNotifs: the single service instance serves its clients'
    // calls, and the notifications, concurrently.
    private readonly object access = new object();

    // Abstract methods and properties

    protected abstract void Notify(NotificationClientType callback, NotificationType notif, object args); // the callback of the client: each notification type calls it with corresponding parameters

    protected abstract NotificationType NotificationForClientChange { get; }


    #region Constructor

    public ServantBase()
    {
      clients = new List<ClientInfo>();
      clientsByNotif = new Dictionary<NotificationType, List<ClientInfo>>();
      // Every enum value gets an empty list up front, so clientsByNotif[notif] never throws for a
      // valid value. This also requires NotificationType to be an enum, otherwise Enum.GetValues
      // throws and the service cannot be built.
      foreach (NotificationType notif in Enum.GetValues(typeof(NotificationType)))
        clientsByNotif.Add(notif, new List<ClientInfo>());

      clientToOnlyNotifs = null;
    }
    #endregion

    #region Public service methods exposure to clients
    // Abstract method implementation


    /// <summary>
    /// Called by the CLIENT: Attaches to the server for some notification (types previously registered)
    /// </summary>
    /// <param name="notifs"> the notifications (previously registered in the service) in which the client is interested in</param>
    /// <returns>true if OK; false, in case off error</returns>
    public bool AttachFor(NotificationType[] notifs)
    {
      try
      {
        tracer.TraceInformation("Calling AttachFor({0})...", ToString(notifs));

        OperationContext operationContext = OperationContext.Current;
        IContextChannel channel = operationContext.Channel;
        ClientInfo existingClient;
        bool hasBeenCreated;
        lock (access)
        {
          existingClient = GetClientInfo(channel);
          // A channel identifies a client: a second AttachFor from the same channel reuses its
          // ClientInfo and only adds notification types.
          hasBeenCreated = (existingClient == null);
          if (hasBeenCreated)
          { 
            // Create a client to be used for notifications
            NotificationClientType callback = operationContext.GetCallbackChannel<NotificationClientType>();
            if (callback == null)
            {
              tracer.TraceEvent(TraceEventType.Error, 0, "AttachFor error: Client does not implement {0}", typeof(NotificationClientType).Name);
              return false;
            }
            existingClient = new ClientInfo(callback, channel);
            this.clients.Add(existingClient);
          }

          // Add the client to the notification's list of the new caller (already existing in the list before)
          foreach (NotificationType notif in notifs)
          {
            // The Contains check keeps each client at most once per list, so NotifsCount counts
            // distinct notification types and duplicates in notifs are ignored.
            if (!this.clientsByNotif[notif].Contains(existingClient))
            {
              this.clientsByNotif[notif].Add(existingClient);
              ++existingClient.NotifsCount;
            }
          }
        }

        // tell the server that a new client has attached
        Notify(NotificationForClientChange, new ClientChangeInfo(ClientChangeType.Attach, existingClient, notifs));



        // To detect the client's channel abort
        if (hasBeenCreated)
        {
          channel.Closing += new EventHandler(ChannelToClient_Closing);
          channel.Faulted += new EventHandler(ChannelToClient_Faulted);
        }

        tracer.TraceInformation("AttachFor: After attaching, status:\n{0}", ToString());

        return true;
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "AttachFor error: {0}", e.ToString());

        return false;
      }
    }

    /// <summary>
    /// Called by the CLIENT: Dettached from the server for some notification (previously registered)
    /// </summary>
    /// <param name="notifs"> the notifications (previously registered in the service) in which the client is dettaching from</param>
    public void DettachFor(NotificationType[] notifs)
    {
      try
      {
        tracer.TraceInformation("Calling DettachFor({0})...", ToString(notifs));

        DettachFor(OperationContext.Current.Channel, notifs); 
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "DettachFor error: {0}", e.ToString());
      }
    }

    /// <summary>
    /// Called by the CLIENT: Dettaches the corresponding IContextChannel (the client)  from all the notifications.
    /// Use of a the ClientInfo or the channel is transparent for the client: the server never gives back any of these
    /// </summary>
    public void DettachForAll()
    {
      try
      {
        tracer.TraceInformation("Calling DettachForAll()...");

        DettachForAll(OperationContext.Current.Channel);
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "DettachForAll error: {0}", e.ToString());
      }
    }

    /// <summary>
    /// Causes all notifications to be sent only to the current client and not the others:
    /// It's a way to show the current client that a change is happening, without notifiying the others of the same
    /// </summary>
    /// <returns> true if OK; false, otherwise (exception, or another client already asked for that)</returns>
    public bool DisableNotificationsForOthers()
    {
      try
      {
        tracer.TraceInformation("Calling DisableNotificationsForOthers()...");

        lock (access)
        {
          // Only one client at a time may take exclusive delivery. A second caller gets false until
          // the holder re-enables, or is detached.
          if (clientToOnlyNotifs != null)
            return false;

          ClientInfo ci = GetClientInfo(OperationContext.Current.Channel);
          // A caller that never attached cannot take exclusive delivery, because it has no
          // ClientInfo to receive notifications.
          if (ci == null)
            return false;

          clientToOnlyNotifs = ci;
        }

        tracer.TraceInformation("DisableNotificationsForOthers: After disabling, status:\n{0}", ToString());

        return true;
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "DisableNotificationsForOthers error: {0}", e.ToString());
        return false;
      }
    }

    /// <summary>
    /// Reenables the notifications for the other clients (after a previous DisableNotificationsForOthers call by this same client)
    /// </summary>
    public void EnableNotificationsForOthers()
    {
      try
      {
        tracer.TraceInformation("Calling EnableNotificationsForOthers()...");

        lock (access)
        {
          if (clientToOnlyNotifs == null) // others don't have notifications... so...
            return;

          ClientInfo ci = GetClientInfo(OperationContext.Current.Channel);
          // Only the client that disabled the others can re-enable them. For any other caller this
          // returns without any trace.
          if (ci != clientToOnlyNotifs) // cannot remove others ClientInfo ...
            return;

          clientToOnlyNotifs = null;
        }

        tracer.TraceInformation("EnableNotificationsForOthers: After enabling, status:\n{0}", ToString());
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "EnableNotificationsForOthers error: {0}", e.ToString());
      }
    }

    /// <summary>
    /// Prints the complete status of the client-notifications lists:
    /// What clients are connected for what notifications
    /// </summary>
    /// <returns>the string of clients</returns>
    public override string ToString()
    {
      try
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(" NotificationService [Clients registered by notification type:\n");
        lock (access)
        {
          foreach (NotificationType notif in clientsByNotif.Keys)
          {
            sb.AppendFormat("  -{0}\n", notif);
            foreach (ClientInfo client in clientsByNotif[notif])
              sb.AppendFormat("    +{0}\n", client.ToString());
          }

          if (clientToOnlyNotifs != null)
            sb.AppendFormat("  One client takes all notifications: {0}\n", clientToOnlyNotifs.ToString());
        }

        sb.Append(" ]");

        return sb.ToString();
      }
      catch (Exception e)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "ToString error: {0}", e.ToString());

        // An empty string is returned on failure so that the tracing calls that embed this status
        // never throw.
        return string.Empty;
      }
    }
    #endregion

    #region Protected service methods to be used in derived classes
    /// <summary>
    /// Determines the corresponding to the argument channel (used to contact the client)
    /// </summary>
    /// <param name="channel">the channel</param>
    /// <returns>the corresponding link represntation; null, if not found</returns>
    protected ClientInfo GetClientInfo(IContextChannel channel)
    {
      // The match is by reference on the channel object, or by its session, because Mono hands
      // every call of a session a channel object of its own. A client that reconnects on a new
      // channel is treated as a new client.
      lock (access)
        return clients.Find(ci => ci.Channel == channel || (channel.SessionId != null && ci.Channel.SessionId == channel.SessionId));
    }

    /// <summary>
    /// The function used by the server to notify a notification to the attached (previously) clients
    /// </summary>
    /// <param name="notif">The notification type identifying: what to notify and with what arguments</param>
    protected void Notify (NotificationType notif, object args)
    {
      // The exclusive client and the clients of notif are read under the lock, and notified on
      // copies, so that clients attaching or detaching meanwhile do not disturb the loop.
      ClientInfo onlyClient;
      bool onlyClientHasNotif;
      lock (access)
      {
        onlyClient = this.clientToOnlyNotifs;
        onlyClientHasNotif = onlyClient != null && this.clientsByNotif[notif].Contains(onlyClient);
      }

      // send the notification to the client that is treating all the notifications: (to notify him in any case) and only him
      if (onlyClient != null)
      {
        // The exclusive client only receives notification types it is attached to. Others receive
        // nothing while the exclusive client is set, even for types the exclusive client does not
        // hold.
        if (onlyClientHasNotif)
        {
          try
          {
            Notify(onlyClient.Callback, notif, args); // notify him for that notification
          }
          catch (Exception e)
          {
            tracer.TraceEvent(TraceEventType.Error, 0, "Notify error: {0}", e.ToString());

            // dettach this client for all notifications
            DettachForAll(onlyClient);
          }
        }
      }

      // This is re-checked rather than written as else, so that the exclusive client being dropped
      // above lets everyone else receive this notification.
      if (clientToOnlyNotifs == null) // notify all: no client has been "chosen" as the only one to be treat as sensor mode/normal device
      {
        List<ClientInfo> clientsForNotif;
        lock (access)
          clientsForNotif = new List<ClientInfo>(this.clientsByNotif[notif]);
        // Failed clients are collected and detached after the loop, because DettachForAll changes
        // the lists.
        List<ClientInfo> clientsToDettach = new List<ClientInfo>();
        foreach (ClientInfo client in clientsForNotif)
        {
          try
          {
            Notify(client.Callback, notif, args);
          }
          catch (Exception e)
          {
            tracer.TraceEvent(TraceEventType.Error, 0, "Notify error: {0}", e.ToString());

            clientsToDettach.Add(client);
          }
        }
        // dettach the faulted clients
        foreach (ClientInfo client in clientsToDettach)
          DettachForAll(client);
      }
    }
    /// <summary>
    /// Converts an array of notifictions into a string (for debugging purposes)
    /// </summary>
    /// <param name="notifs">the list of notifications</param>
    /// <returns>the string of comma separated list of notifications</returns>
    protected string ToString(NotificationType[] notifs)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append('[');
      foreach (NotificationType notif in notifs)
        sb.AppendFormat("{0},", notif);
      sb.Append(']');
      return sb.ToString();
    }

    /// <summary>
    /// Dettaches the client, specified by argument, from the notifications, specified by argument
    /// </summary>
    /// <param name="clientInfo">The client to dettach from the server</param>
    /// <param name="notifs">The notifications to be dettached</param>
    protected void DettachFor(ClientInfo clientInfo, NotificationType[] notifs)
    {
      tracer.TraceInformation("DettachFor({0}, {1})...", clientInfo.ToString(), ToString(notifs));

      lock (access)
      {
        // for each notification, remove the client from its list
        foreach (NotificationType notif in notifs)
        {
          // The count only drops when the client was actually in the list, so detaching from types
          // it never held leaves NotifsCount unchanged.
          if (clientsByNotif[notif].Remove(clientInfo))
            clientInfo.NotifsCount--;
        }

        // if there is no notification from that client, remove it also and dettach from the events
        if (clientInfo.NotifsCount == 0)
        {
          clients.Remove(clientInfo);

          if (clientInfo == clientToOnlyNotifs) // remove it as the only client to be notified
            clientToOnlyNotifs = null;

          // Removing a new EventHandler works because delegate equality compares target and method.
          // Without this, a later Closing or Faulted on the channel would call DettachForAll for a
          // client that is already gone, and it would only be traced as an error.
          clientInfo.Channel.Closing -= new EventHandler(ChannelToClient_Closing);
          clientInfo.Channel.Faulted -= new EventHandler(ChannelToClient_Faulted);
        }
      }

      // tell the server that a client has detached
      Notify(NotificationForClientChange, new ClientChangeInfo(ClientChangeType.Detach, clientInfo, notifs));

      tracer.TraceInformation("DettachFor: After detaching, status:\n{0}", ToString());
    }

    /// <summary>
    /// Dettaches the client, specified by argument, from the notifications, specified by argument
    /// </summary>
    /// <param name="channel">The clien's channel to dettach from the server</param>
    /// <param name="notifs">The notifications to be dettached</param>
    protected void DettachFor(IContextChannel channel, NotificationType[] notifs)
    {
      ClientInfo ci = GetClientInfo(channel);
      if (ci != null)
        DettachFor(ci, notifs);
      else
        tracer.TraceEvent(TraceEventType.Error, 0, "DettachFor error: Trying to dettach a non-previously attached client (address={0})", channel.RemoteAddress.ToString());
    }

    /// <summary>
    /// Dettaches the specified client from all the notifications, as if wished by him to do so
    /// </summary>
    /// <param name="clientInfo">The client to dettach</param>
    protected void DettachForAll(ClientInfo clientInfo)
    {
      // The cast is valid because Enum.GetValues returns an array of the enum's own type.
      // Detaching from every value is harmless for notifications the client never held, because
      // Remove returns false and the count is left alone.
      DettachFor(clientInfo, (NotificationType[])Enum.GetValues(typeof(NotificationType)));
    }

    /// <summary>
    /// Dettaches the specified client from all the notifications, as if wished by him to do so
    /// </summary>
    /// <param name="channel">The client to dettach</param>
    protected void DettachForAll(IContextChannel channel)
    {
      DettachFor(channel, (NotificationType[])Enum.GetValues(typeof(NotificationType)));
    }
    #endregion
    #region Local methods for the abnormal channel termination (suposed to be by the event handler functions Closing/Faulted from IContextChannel)
    /// <summary>
    /// Handles the closing event triggered on the client's communication channel to end gracefully the connection with the server
    /// </summary>
    /// <param name="sender">the channel that will be closed</param>
    /// <param name="e">the event description</param>
    private void ChannelToClient_Closing(object sender, EventArgs e)
    {
      OnChannelProblem(sender, e, "Channel Closing");
    }
    /// <summary>
    /// Handles the faulted event triggered on the client's communication channel
    /// </summary>
    /// <param name="sender">the channel that faulted</param>
    /// <param name="e">the event description</param>
    private void ChannelToClient_Faulted(object sender, EventArgs e)
    {
      OnChannelProblem(sender, e, "Channel Faulted");
    }

    /// <summary>
    /// Does the real work for the previous events: what should be done when a problem with the client's communication is detected:
    /// the corresponding channel is dettached from the NotificationService
    /// </summary>
    /// <param name="sender">the channel</param>
    /// <param name="e">the event description</param>
    /// <param name="reason">the reason description (for tracing)</param>
    private void OnChannelProblem(object sender, EventArgs e, string reason)
    {
      try
      {
        tracer.TraceInformation("OnChannelProblem({0}: {1}): Dettaching it for all notifications...", reason, e.ToString());
        // Closing and Faulted can both fire for one channel. Once the first handler has detached
        // the client, the second finds no ClientInfo and only traces an error.
        if (sender is IContextChannel)
          DettachForAll(sender as IContextChannel);
        else
          tracer.TraceEvent(TraceEventType.Error, 0, "OnChannelProblem error: Not recognized sender, type {0}", sender.GetType());
      }
      catch (Exception ex)
      {
        tracer.TraceEvent(TraceEventType.Error, 0, "OnChannelProblem({0}) error: {1}", reason, ex.ToString());
      }
    }
    #endregion
  }
}
