/*
 * Exposes biometric, card, display, relay and network device operations as a web service, and
 * forwards scan events to registered URLs in realtime. Each device call looks up the device from
 * the connection string in RemoteDevice.ID through WebServantBase, delegates to one device
 * interface, traces the call and either rethrows errors or returns a fallback value. For realtime
 * delivery, scanner events reach OnScannedRealtime and OnScannedIncidenciesRealtime through two
 * notification threads. Those handlers store each event in the SQLite file rt.db, in the RT_EVENTS
 * table, numbered per device through the RT_DEVICES table. RealtimeInfo.Notify then POSTs the
 * stored events of its device to the device's URL and deletes each one that got a response. When a
 * push fails, the static online flag turns off and a reconnect thread retries every started
 * scanner until a push succeeds; all of this state is static and is set up by the first servant
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using IxriTec;
using IxriTec.Core;
using System.Net;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Data.SQLite;
using IxriTec.Aldario.FENMETRO;
using System.Threading;

namespace DalbeNix
{
	/// <summary>
	/// Each instance answers calls through the device lookup of WebServantBase. The realtime state
	/// lives in static fields shared by every instance, so a registration made through one servant
	/// is seen by all of them.
	/// </summary>
	public class WebServant : WebServantBase, IWebService
	{
		/// <summary>
		/// Class of Realtime devices, that keeps Realtime line information permanently
		/// </summary>
		public class RT_Device
		{
			private string	id_device;              // Device identifier
			private string	time;                 //Timestamp at which the device was registered, format yyMMddHHmmss
			private string	url;                 // Url to which RealTime information items must be send
			/// <summary>
			/// Holds the number of the last event stored for this device. NextNum_Event adds one to
			/// it to number the next event, and AddEvent writes the new value back to every row of
			/// the device.
			/// </summary>
			private int     id_event;            // Identifier of the last event added for the device
			/// <summary>
			/// Together with id_device it identifies a registration: Contains and DeleteDevice
			/// match on both, so one device can hold one online and one offline row.
			/// </summary>
			private int		type;					// Type of realtimer line, 0 = online, 1 = offline

			/// <summary>
			/// Rejects a null id, time or url, and rejects an event number of -1. Any other event
			/// number, 0 included, is accepted.
			/// </summary>
			internal RT_Device
				(
					string _id_device,
					 string _time,
					 string _url,
					 int _id_event,
					 int _type
				)
			{
				if (_id_device == null) throw new ArgumentNullException("id_device");
				if (_time == null) throw new ArgumentNullException("time");
				if (_url == null) throw new ArgumentNullException("url");
				if (_id_event == -1) throw new ArgumentNullException("id_event");
				if (_id_event == -1) throw new ArgumentNullException("type");

				id_device = _id_device;
				time = _time;
				url = _url;
				id_event = _id_event;
				type = _type;
			}



			public string Id_device
			{
				get { return id_device; }
			}

			public string Time
			{
				get { return time; }
			}


			public string Url
			{
				get { return url; }
			}

			public int Id_event
			{
				get { return id_event; }
			}
			public int Type
			{
				get { return type; }
			}
		}
		/// <summary>
		/// Class of Realtime events: event data (user identification, id_device, timestamp) stored in the database to be resent to its realtime listeners.
		/// </summary>
		public class RT_Event
		{
			private int     id_event;            // Event identifier
			private	string	id_device;              // Device identifier
			private string id_user;                 // User identification artifact
			private int		type;					// Event type
			private int     identify;            // 1 if the event carries a user identification, 0 otherwise
			/// <summary>
			/// Stored as 1 or 0. OnScannedIncidenciesRealtime passes Convert.ToInt32 of a bool, and
			/// OnScannedRealtime always passes 0.
			/// </summary>
			private int     success;             // true: marcatje correcte, false: invàlid
			/// <summary>
			/// OnScannedRealtime stores -1 here. OnScannedIncidenciesRealtime stores the
			/// notification code it receives.
			/// </summary>
			private int     workcode;              // Work code
			/// <summary>
			/// Kept as the text stored in RT_EVENTS. Both event handlers write it as yyyy-MM-dd
			/// HH:mm:ss, and Notify sends it unchanged as timeStamp.
			/// </summary>
			private string	time;                 // TimeStamp
	
			
			/// <summary>
			/// Only an event number of -1, a null device or a null time is rejected. id_user may be
			/// null, and the fallback number 0 from NextNum_Event passes.
			/// </summary>
			internal RT_Event
				(
					int _id_event,
					string _id_device,
					 string _id_user,
					 int _type,
					 int _identify,
					 int _success,
					 int _workcode,
					 string _time
				)
			{
				if (_id_event == -1) throw new ArgumentNullException("id_event");
				if (_id_device == null) throw new ArgumentNullException("id_device");
				if (_time == null) throw new ArgumentNullException("time");

				id_event = _id_event;
				id_device = _id_device;
				id_user = _id_user;
				type = _type;
				identify = _identify;
				success = _success;
				workcode = _workcode;
				time = _time;
			}


			public int Id_event
			{
				get { return id_event; }
			}
			public string Id_device
			{
				get { return id_device; }
			}

			public string Id_user
			{
				get { return id_user; }
			}
			public int Type
			{
				get { return type; }
			}
			public int Identify
			{
				get { return identify; }
			}
			public int Success
			{
				get { return success; }
			}
			public int Workcode
			{
				get { return workcode; }
			}
			public string Time
			{
				get { return time; }
			}
		}


		/// <summary>
		/// Wraps one open SQLite connection to the realtime file and keeps in-memory copies of its
		/// RT_DEVICES and RT_EVENTS tables. Each write method runs its SQL first and then rebuilds
		/// or edits the matching copy, so readers of Rt_devices and Rt_events see the tables as of
		/// the last write made through this object.
		/// </summary>
		public class Database : IDisposable
		{
			public const string defaultExtension = ".db";

			private string fileName;

			private RT_DeviceCollection rt_devices;
			private RT_EventCollection rt_events;

			/// <summary>
			/// Opened by the constructor and used by every command, including the collection
			/// loaders, which reach it through owner.connection. Dispose releases it and sets it to
			/// null.
			/// </summary>
			private SQLiteConnection connection = null;

			/// <summary>
			/// A null name throws. A missing file is created and filled by the schema script held
			/// in the rt resource, and the built-in Users group is given write access to it. The
			/// file is then opened with New=False and both tables are loaded into memory.
			/// </summary>
			public Database(string fileName)
			{
				if (fileName == null) throw new ArgumentNullException("fileName");

				this.fileName = fileName;

				if (!File.Exists(fileName))
				{
					// Create and initialize new database if it does not exist
					SQLiteConnection connection = new SQLiteConnection("Version=3;New=True;Compress=False;Data Source=" + fileName);

					// This local connection hides the field of the same name. It serves only to
					// run the schema script and is closed before the field's connection is opened.
					connection.Open();

					SQLiteCommand command = connection.CreateCommand();
					command.CommandText = IxriTec.Aldario.FENMETRO.Properties.Resources.rt;

					// Only a result of -1 is treated as a failed script.
					if (command.ExecuteNonQuery() == -1)
						throw new Exception("Error while executing creation database schema script");

					connection.Close();

					try
					{
						// The rule lets accounts in the Users group write the file. Where access
						// control lists are not supported, the exception is caught and the file
						// keeps its default rights.
						FileSecurity fileSecurity = File.GetAccessControl(fileName);
						fileSecurity.AddAccessRule(
							new FileSystemAccessRule(
								new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
								FileSystemRights.Write,
								AccessControlType.Allow));

						File.SetAccessControl(fileName, fileSecurity);
					}
					catch (PlatformNotSupportedException) { }
				}

				// By this point the file exists, whether it was found or just created, so
				// New=False opens it without recreating it.
				connection = new SQLiteConnection("Version=3;New=False;Compress=False;Data Source=" + fileName);

				connection.Open();

	
				// Both collections read their table through the field connection, so they must be
				// built only after it is open.
				rt_devices = new RT_DeviceCollection(this);
				rt_events = new RT_EventCollection(this);
			}

			/// <summary>
			/// Runs Dispose when the object is collected without an explicit call. The null check
			/// in Dispose makes a second call do nothing.
			/// </summary>
			~Database()
			{
				Dispose();
			}

			public RT_DeviceCollection Rt_devices
			{
				get { return rt_devices; }
			}

			public RT_EventCollection Rt_events
			{
				get { return rt_events; }
			}

			public SQLiteConnection Connection
			{
				get { return connection; }
			}

			/// <summary>
			/// Returns the device's stored last event number plus one; for example, a stored
			/// id_event of 5 gives 6. With an online and an offline row, ExecuteScalar takes the
			/// first row. With no row it returns null, which Convert.ToInt32 turns into 0, giving
			/// 1. Any exception gives 0.
			/// </summary>
			public int NextNum_Event(string _id_device)
			{
				try
				{
					SQLiteCommand cmd = new SQLiteCommand("SELECT id_event FROM RT_DEVICES WHERE id_device = @id_device", connection);
					cmd.Parameters.Add("id_device", System.Data.DbType.String);
					cmd.Parameters["id_device"].Value = _id_device;


					return Convert.ToInt32(cmd.ExecuteScalar()) + 1;
				}
				catch
				{
					return 0;
				}
			}
			/// <summary>
			/// Builds the object first, so the constructor's checks run before any SQL. After the
			/// insert, the device collection is reloaded from the table instead of being appended
			/// to.
			/// </summary>
			public RT_Device Add_Device
				(
					string _id_device,
					 string _time,
					 string _url,
					 int _id_event,
					 int _type
				)
			{
				RT_Device rt_device = new RT_Device(
					_id_device,
					 _time,
					 _url,
					 _id_event,
					 _type);

				SQLiteCommand cmd = new SQLiteCommand(
							 "INSERT INTO RT_DEVICES (id_device, time, url, id_event, type) VALUES (@id_device, @time, @url, @id_event, @type)"
							 , connection);

				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _id_device;
				cmd.Parameters.Add("time", System.Data.DbType.String);
				cmd.Parameters["time"].Value = _time;
				cmd.Parameters.Add("url", System.Data.DbType.String);
				cmd.Parameters["url"].Value = _url;
				cmd.Parameters.Add("id_event", System.Data.DbType.Int32);
				cmd.Parameters["id_event"].Value = _id_event;
				cmd.Parameters.Add("type", System.Data.DbType.Int32);
				cmd.Parameters["type"].Value = _type;


				cmd.ExecuteNonQuery();
				rt_devices = new RT_DeviceCollection(this);
				return rt_device;
			}
			
			
			/// <summary>
			/// Inserts a registration that is already built, reloads the collection and returns
			/// true whenever the insert does not throw. Callers check Contains first, so the same
			/// id and type are not stored twice.
			/// </summary>
			public bool Add_Device
				(
					RT_Device _rt_device
				)
			{
				SQLiteCommand cmd = new SQLiteCommand(
							 "INSERT INTO RT_DEVICES (id_device, time, url, id_event, type) VALUES (@id_device, @time, @url, @id_event, @type)"
							 , connection);

				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _rt_device.Id_device;
				cmd.Parameters.Add("time", System.Data.DbType.String);
				cmd.Parameters["time"].Value = _rt_device.Time;
				cmd.Parameters.Add("url", System.Data.DbType.String);
				cmd.Parameters["url"].Value = _rt_device.Url;
				cmd.Parameters.Add("id_event", System.Data.DbType.Int32);
				cmd.Parameters["id_event"].Value = _rt_device.Id_event;
				cmd.Parameters.Add("type", System.Data.DbType.Int32);
				cmd.Parameters["type"].Value = _rt_device.Type;

				cmd.ExecuteNonQuery();
				
				rt_devices = new RT_DeviceCollection(this);
				return true;
			}

			/// <summary>
			/// Empties RT_DEVICES and then clears the in-memory list in place. No reload is needed
			/// because the table is known to be empty.
			/// </summary>
			public bool ClearDevice()
			{	
				SQLiteCommand cmd = new SQLiteCommand(
							 "DELETE FROM RT_DEVICES"
							 , connection);

				cmd.ExecuteNonQuery();
				
				rt_devices.Clear();
				return true;
			}

			/// <summary>
			/// Acts only when the cached list holds a registration with the same id and type.
			/// Otherwise nothing is deleted, and true is still returned.
			/// </summary>
			public bool DeleteDevice
				(
					RT_Device _device
				)
			{
				if (rt_devices.Contains(_device))
				{
					// Only the registration of this type: a device can have an online and an offline one.
					SQLiteCommand cmd = new SQLiteCommand(
								 "DELETE FROM RT_DEVICES WHERE id_device = @id_device AND type = @type"
								 , connection);

					cmd.Parameters.Add("id_device", System.Data.DbType.String);
					cmd.Parameters["id_device"].Value = _device.Id_device;
					cmd.Parameters.Add("type", System.Data.DbType.Int32);
					cmd.Parameters["type"].Value = _device.Type;

					cmd.ExecuteNonQuery();
					// A new collection replaces the field. A list a caller has already taken from
					// the indexer keeps the old entries, which lets StopRealtimeNotification go on
					// iterating while it deletes.
					rt_devices = new RT_DeviceCollection(this);
				}
				return true;
			}


			/// <summary>
			/// Numbers the event as the device's stored last number plus one, inserts it, reloads
			/// the event collection and then writes the number back to RT_DEVICES. Example: with a
			/// stored id_event of 5, both NextNum_Event calls before the update give 6, and the
			/// update's own call still reads 5 and writes 6, so the next event gets 7.
			/// </summary>
			public RT_Event AddEvent
				(
					 string _id_device,
					 string _id_user,
					 int _type,
					 int _identify,
					 int _success,
					 int _workcode,
					 string _time
				)
			{
				// The event is numbered through the servant's static database field, not through
				// this instance.
				RT_Event rt_event = new RT_Event(WebServant.database.NextNum_Event(_id_device),_id_device,_id_user,_type,_identify,_success,_workcode,_time);


				SQLiteCommand cmd = new SQLiteCommand(
							 "INSERT INTO RT_EVENTS (id_event, id_device, id_user, type, identify, success, workcode, time) VALUES (@id_event, @id_device, @id_user, @type, @identify, @success, @workcode, @time)"
							 , connection);

				cmd.Parameters.Add("id_event", System.Data.DbType.Int32);
				cmd.Parameters["id_event"].Value = WebServant.database.NextNum_Event(_id_device);
				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _id_device;
				cmd.Parameters.Add("id_user", System.Data.DbType.String);
				cmd.Parameters["id_user"].Value = _id_user;
				cmd.Parameters.Add("type", System.Data.DbType.Int32);
				cmd.Parameters["type"].Value = _type;
				cmd.Parameters.Add("identify", System.Data.DbType.Int32);
				cmd.Parameters["identify"].Value = _identify;
				cmd.Parameters.Add("success", System.Data.DbType.Int32);
				cmd.Parameters["success"].Value = _success;
				cmd.Parameters.Add("workcode", System.Data.DbType.Int32);
				cmd.Parameters["workcode"].Value = _workcode;
				cmd.Parameters.Add("time", System.Data.DbType.String);
				cmd.Parameters["time"].Value = _time;

				
				cmd.ExecuteNonQuery();
				rt_events = new RT_EventCollection(this);


				// The update runs after the insert. The number it stores comes from the unchanged
				// device row, so it equals the number just inserted. It applies to every row of
				// the device, so the online and offline rows share one counter.
				cmd = new SQLiteCommand(
					"UPDATE RT_DEVICES SET id_event = @id_event WHERE id_device = @id_device"
					, connection);
				cmd.Parameters.Add("id_event", System.Data.DbType.Int32);
				cmd.Parameters["id_event"].Value = WebServant.database.NextNum_Event(_id_device);
				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _id_device;

				cmd.ExecuteNonQuery();

				return rt_event;
			}
			
			/// <summary>
			/// Inserts without the id_event column, so the object's Id_event is not written. The
			/// device's counter in RT_DEVICES is also left unchanged.
			/// </summary>
			public bool AddEvent
				(
					RT_Event _rt_event
				)
			{
				SQLiteCommand cmd = new SQLiteCommand(
							 "INSERT INTO RT_EVENTS (id_device, id_user, type, identify, success, workcode, time) VALUES (@id_device, @id_user, @type, @identify, @success, @workcode, @time)"
							 , connection);

				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _rt_event.Id_device;
				cmd.Parameters.Add("id_user", System.Data.DbType.String);
				cmd.Parameters["id_user"].Value = _rt_event.Id_user;
				cmd.Parameters.Add("type", System.Data.DbType.Int32);
				cmd.Parameters["type"].Value = _rt_event.Type;
				cmd.Parameters.Add("identify", System.Data.DbType.Int32);
				cmd.Parameters["identify"].Value = _rt_event.Identify;
				cmd.Parameters.Add("success", System.Data.DbType.Int32);
				cmd.Parameters["success"].Value = _rt_event.Success;
				cmd.Parameters.Add("workcode", System.Data.DbType.Int32);
				cmd.Parameters["workcode"].Value = _rt_event.Workcode;
				cmd.Parameters.Add("time", System.Data.DbType.String);
				cmd.Parameters["time"].Value = _rt_event.Time;

				cmd.ExecuteNonQuery();
				

				rt_events = new RT_EventCollection(this);
				return true;
			}

			/// <summary>
			/// Deletes the pending events of every device and reloads the now empty collection.
			/// </summary>
			public bool ClearEvent()
			{
				SQLiteCommand cmd = new SQLiteCommand(
							 "DELETE FROM RT_EVENTS"
							 , connection);

				cmd.ExecuteNonQuery();

				rt_events = new RT_EventCollection(this);
				return true;
			}

			/// <summary>
			/// Called by RealtimeInfo.Notify for each event it has delivered. The collection is
			/// reloaded after every deletion, so deleting n events reads the table n times.
			/// </summary>
			public bool DeleteEvent
				(
					int _id_event,
					string _id_device
				)
			{
				// Event numbers are counted per device, so the device is part of the key.
				SQLiteCommand cmd = new SQLiteCommand(
							 "DELETE FROM RT_EVENTS WHERE id_event = @id_event AND id_device = @id_device"
							 , connection);

				cmd.Parameters.Add("id_event", System.Data.DbType.Int32);
				cmd.Parameters["id_event"].Value = _id_event;
				cmd.Parameters.Add("id_device", System.Data.DbType.String);
				cmd.Parameters["id_device"].Value = _id_device;

				cmd.ExecuteNonQuery();
				rt_events = new RT_EventCollection(this);

				return true;
			}


			/// <summary>
			/// Releases only the connection. The cached collections stay readable, but every write
			/// needs the connection, so writes must not follow Dispose.
			/// </summary>
			public void Dispose()
			{
				if (connection != null)
				{
					connection.Dispose();
					connection = null;
				}
			}

			/// <summary>
			/// Callers get a read-only view through ReadOnlyCollection, while the nested code
			/// changes the wrapped list through Items. Database rebuilds the collection after most
			/// writes.
			/// </summary>
			public class RT_DeviceCollection : System.Collections.ObjectModel.ReadOnlyCollection<WebServant.RT_Device>
			{
				private Database owner;
				private List<RT_Device>[] rt_devices;

				/// <summary>
				/// Loads every RT_DEVICES row in table order. SequentialAccess requires columns to
				/// be read in select order, which the loop keeps. The numbers go through ToString
				/// and Convert.ToInt32, so a non-numeric id_event or type throws and the collection
				/// is not built.
				/// </summary>
				internal RT_DeviceCollection
					(
						Database _owner
					)
					: base(new List<RT_Device>())
				{
					owner = _owner;

					rt_devices = new List<RT_Device>[0];


					SQLiteCommand cmd = new SQLiteCommand(
						"SELECT id_device, time, url, id_event, type FROM RT_DEVICES"
						, owner.connection);
					SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);

					while (reader.Read())
					{
						string _id_device = reader["id_device"].ToString();
						string _time = reader["time"].ToString();
						string _url = reader["url"].ToString();
						int _id_event = Convert.ToInt32(reader["id_event"].ToString());
						int _type = Convert.ToInt32(reader["type"].ToString());


						RT_Device rt_device = new RT_Device(_id_device, _time, _url, _id_event, _type);

						Items.Add(rt_device);
					}
					// The reader is closed before the command that produced it is disposed.
					reader.Close();
					cmd.Dispose();
				}


				/// <summary>
				/// Returns a new list with every registration of the id, online and offline alike,
				/// or an empty list when there is none. Because the list is a copy, callers may
				/// change the database while they walk it.
				/// </summary>
				public List<RT_Device> this[string id_device]
				{
					get
					{
						List<RT_Device> device = new List<RT_Device>();
						foreach (RT_Device item in Items)
						{
							if (item.Id_device == id_device)
								device.Add(item);
						}

						return device;
					}
				}


				/// <summary>
				/// Appends to the in-memory list only. Nothing is written to RT_DEVICES, so the
				/// next reload by Database drops the entry unless it was also inserted.
				/// </summary>
				public RT_Device Add
				(
					string _id_device,
					string _time,
					string _url,
					int _id_event,
					int _type
				)
				{
					RT_Device rt_device = new RT_Device(
						_id_device,
						 _time,
						 _url,
						 _id_event,
						 _type);

					Items.Add(rt_device);
					return rt_device;
				}

				/// <summary>
				/// Memory only, like the other Add. It always returns true.
				/// </summary>
				public bool Add
				(
					RT_Device _rt_device
				)
				{
					
					Items.Add(_rt_device);
					
					return true;
				}


				/// <summary>
				/// Empties the list only. Database.ClearDevice pairs it with the table delete.
				/// </summary>
				public void Clear()
				{
					Items.Clear();
				}


				/// <summary>
				/// Walks backwards so RemoveAt does not shift entries not yet checked. It removes
				/// every registration of the id, of both types, and always returns true.
				/// </summary>
				public bool Delete
					(
						string _id_device
					)
				{
					for (int i = Items.Count - 1; i >= 0; i--)
					{
						if (Items[i].Id_device == _id_device)
							Items.RemoveAt(i);
					}
					return true;
				}


				/// <summary>
				/// Matches on id and type only and ignores url, time and event number. A
				/// registration with a new url therefore still counts as present, and the stored
				/// one is kept.
				/// </summary>
				public bool Contains
					(
						RT_Device _device
					)
				{
					foreach (RT_Device item in Items)
					{
						if (item.Id_device == _device.Id_device && item.Type == _device.Type)
							return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Cached copy of RT_EVENTS, rebuilt by Database after each event write.
			/// RealtimeInfo.Notify walks it to find the events still to be sent.
			/// </summary>
			public class RT_EventCollection : System.Collections.ObjectModel.ReadOnlyCollection<WebServant.RT_Event>
			{
				private Database owner;
				private List<RT_Event>[] rt_events;

				/// <summary>
				/// Loads every RT_EVENTS row in select order, following the same reading rules as
				/// the device collection. A non-numeric number column throws.
				/// </summary>
				internal RT_EventCollection
					(
						Database _owner
					)
					: base(new List<RT_Event>())
				{
					owner = _owner;

					rt_events = new List<RT_Event>[0];


					SQLiteCommand cmd = new SQLiteCommand(
						"SELECT id_event, id_device, id_user, type, identify, success, workcode, time FROM RT_EVENTS"
						, owner.connection);
					SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);


					while (reader.Read())
					{
						int _id_event = Convert.ToInt32(reader["id_event"].ToString());
						string _id_device = reader["id_device"].ToString();
						string _id_user = reader["id_user"].ToString();
						int _type = Convert.ToInt32(reader["type"].ToString());
						int _identify = Convert.ToInt32(reader["identify"].ToString());
						int _success = Convert.ToInt32(reader["success"].ToString());
						int _workcode = Convert.ToInt32(reader["workcode"].ToString());
						string _time = reader["time"].ToString();

						RT_Event rt_event = new RT_Event(_id_event, _id_device, _id_user, _type, _identify, _success, _workcode, _time);

						Items.Add(rt_event);
					}
					reader.Close();
					cmd.Dispose();
				}

				/// <summary>
				/// Returns the first event of the device in table order, or null when it has none.
				/// </summary>
				public RT_Event this[string id_device]
				{
					get
					{
						foreach (RT_Event item in Items)
						{
							if (item.Id_device == id_device)
								return item;
						}
						return null;
					}
				}


				/// <summary>
				/// Memory only: RT_EVENTS is not touched, and the next reload by Database drops the
				/// entry.
				/// </summary>
				public RT_Event Add
				(
					 int _id_event,
					 string _id_device,
					 string _id_user,
					 int _type,
					 int _identify,
					 int _success,
					 int _workcode,
					 string _time
				)
				{

					

					RT_Event rt_event = new RT_Event(
						_id_event,
						_id_device,
						_id_user,
						_type,
						_identify,
						_success,
						_workcode,
						_time);

				

					Items.Add(rt_event);
					return rt_event;
				}

				public bool Add
				(
					RT_Event _rt_event
				)
				{
					
					Items.Add(_rt_event);
					
					return true;
				}

				/// <summary>
				/// Clears the list only. Database.ClearEvent deletes from the table and reloads
				/// instead.
				/// </summary>
				public void Clear()
				{
					Items.Clear();
				}

				/// <summary>
				/// Removes by event number alone, on every device. Since numbers are counted per
				/// device, two devices can share one number, and both of their events go.
				/// </summary>
				public bool Delete
					(
						int _id_event
					)
				{
					for (int i = Items.Count - 1; i >= 0; i--)
					{
						if (Items[i].Id_event == _id_event)
							Items.RemoveAt(i);
					}
					return true;
				}


				/// <summary>
				/// Matches an event number on any device, for the same reason as Delete.
				/// </summary>
				public bool Contains
					(
						int _id_event
					)
				{
					foreach (RT_Event item in Items)
					{
						if (item.Id_event == _id_event)
							return true;
					}
					return false;
				}
			}
		}




		/// <summary>
		/// Maps each scanner that has realtime notification started to its RealtimeInfo. The
		/// dictionary is also the lock for its own access, and a non-null value shows that the
		/// shared setup has been done.
		/// </summary>
		protected static Dictionary<IScannerDevice, RealtimeInfo> rtNotifScans;
		/// <summary>
		/// Built with OnScannedRealtime as its callback and subscribed to scanners' Scanned events
		/// by HookNotificationThreads.
		/// </summary>
		protected static ScanningNotificationThread scanNotifThread;
		/// <summary>
		/// Built with OnScannedIncidenciesRealtime as its callback and subscribed to scanners'
		/// SelectionEvents.
		/// </summary>
		protected static SelectEventNotificationThread selectEventsNotifThread;

		/// <summary>
		/// The single realtime store, opened by the first servant. Database.AddEvent and
		/// RealtimeInfo.Notify both reach it through this field.
		/// </summary>
		protected static Database database;

		/// <summary>
		/// Set to false after a failed push. While it is false, the scan handlers only store events
		/// and leave delivery to the reconnect thread. A successful Notify sets it back to true.
		/// </summary>
		protected static bool online = true;
		/// <summary>
		/// Pause in milliseconds between reconnect rounds, replaced by the ReconnectTime setting in
		/// the constructor. Int32.TryParse writes 0 here when the setting does not parse.
		/// </summary>
		protected static int reconnectTime = 1000;

		/// <summary>
		/// Created unstarted by the constructor and started by Notify on its first WebException.
		/// Notify replaces it with a new thread once the old one has stopped or been aborted, since
		/// a Thread cannot be started twice.
		/// </summary>
		protected static Thread reconnect; 
	    /// <summary>
	    /// Every servant traces its creation. The threads, the settings and the database are set up
	    /// only while rtNotifScans is still null.
	    /// </summary>
	    public WebServant() : base()
		{
			tracer.TraceInformation("WebServant.ctor: Calling...");
			// Shared by the servants of a host, like the device cache: set up by the first one.
			if (rtNotifScans != null)
				return;

			rtNotifScans = new Dictionary<IScannerDevice, RealtimeInfo>();
			scanNotifThread = new ScanningNotificationThread(tracer, OnScannedRealtime);
			scanNotifThread.Start();

			selectEventsNotifThread = new SelectEventNotificationThread(tracer, OnScannedIncidenciesRealtime);
			selectEventsNotifThread.Start();

			// Only created here; Notify starts it once a push fails.
			reconnect = new Thread(OnReconnect);
			Int32.TryParse(TelveMex.Properties.Settings.Default.ReconnectTime, out reconnectTime);

			// The data folder sits under the machine-wide application data folder and is created
			// on first run.
			string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "calraRix\\Data");
			if(!Directory.Exists(dataPath))
			{ 
				Directory.CreateDirectory(dataPath);
				// Windows permission step: skipped where the platform has no access control lists.
				try
				{
					// The rule is set on the parent of Data, that is the calraRix folder, not on
					// Data itself.
					DirectorySecurity folderSecurity = Directory.GetAccessControl(Path.GetDirectoryName(dataPath));
					folderSecurity.AddAccessRule(
						new FileSystemAccessRule(
							new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
							FileSystemRights.Write,
							AccessControlType.Allow));

					Directory.SetAccessControl(Path.GetDirectoryName(dataPath), folderSecurity);
				}
				catch (PlatformNotSupportedException) { }
			}
			

		
			string rtDataPath = Path.Combine(dataPath, "rt.db");
			// Opening rt.db creates and initializes the file when it is missing, as done in the
			// Database constructor.
			database = new Database(rtDataPath);
		}

		/// <summary>
		/// Loops for the life of the thread. Each round sends the stored events of every started
		/// scanner, then sleeps for reconnectTime. It ends only through Abort: when a Notify called
		/// from this loop succeeds, it finds this thread Running and aborts it from within.
		/// </summary>
		protected static void OnReconnect()
		{
			while (true)
			{
				// A copy: request threads start and stop realtime notification meanwhile.
				List<RealtimeInfo> rts;
				lock (rtNotifScans)
					rts = new List<RealtimeInfo>(rtNotifScans.Values);
				foreach (RealtimeInfo rt in rts)
				{
					rt.Notify();
				}

				Thread.Sleep(reconnectTime);
			}


		}
		/// <summary>
		/// Replays the stored registrations. Online ones (type 0) start realtime notification again
		/// with their saved url, and offline ones only start scanning. An exception for one device
		/// is swallowed, so the remaining devices are still handled.
		/// </summary>
		public void CheckRTDevices()
		{
			foreach(RT_Device device in database.Rt_devices)
			{				
				try
				{
					
					// Only the id is set on the handle, since StartRealtimeNotification and Scan
					// read nothing else from it.
					RemoteDevice _device = new RemoteDevice();
					_device.ID = device.Id_device;
					
					if (device.Type == 0)
					{	// We only start deviuces in RT mode 
						
						StartRealtimeNotification(_device, device.Url);
					}
					else
					{	// We only start deviuces in offline upload mode
						Scan(_device);
					}
				}
				catch (Exception)
				{
				}
			}
		}


	    /// <summary>
	    /// Checks the connection string with GetValidDevice, whose result is not kept, and returns
	    /// a handle whose ID is that same string. Errors are traced and rethrown.
	    /// </summary>
	    public RemoteDevice GetRemoteDevice(string _connectionString)
        {
            try
            {
                tracer.TraceInformation("GetRemoteDevice({0}): Calling...", _connectionString);
				GetValidDevice<IDevice>(_connectionString);
                RemoteDevice _device = new RemoteDevice();
				
                _device.ID = _connectionString;
				
				// Connection strings containing futronicfs84vf are registered as offline (type 1)
				// with an empty url and event number 0, unless an offline registration of that id
				// already exists. For such rows, CheckRTDevices later only restarts scanning.
				if (_device.ID.Contains("futronicfs84vf"))
				{	// Add new device
					RT_Device rt = new RT_Device(
						_device.ID,
						 DateTime.Now.ToString("yyMMddHHmmss"),
						"",
						0,
						1
						);
					if (!database.Rt_devices.Contains(rt))
					{

						database.Add_Device(rt);
					}
				}
				
				return _device;
			}
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetRemoteDevice: {0}", e.ToString());
				throw;
            }
        }

        /// <summary>
        /// Returns the simple name of every interface that the device object's runtime type
        /// implements, in the order GetInterfaces gives them.
        /// </summary>
        public string[] GetImplementedInterfaces(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetImplementedInterfaces(device={0}): Calling...", _device.ID);
				Type[] _types = GetValidDevice<IDevice>(_device.ID).GetType().GetInterfaces();
                string[] _interfaces = new string[_types.Length];

                int _i = 0;
                foreach (Type _type in _types) _interfaces[_i++] = _type.Name;

				return _interfaces;
			}
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetImplementedInterfaces: {0}", e.ToString());
				throw;
            }
        }

        /// <summary>
        /// Uses the fixed connection string driver=suprema through GetDevice. There is no
        /// try/catch, so errors pass to the caller without being traced.
        /// </summary>
        public string[] GetSupremaDeviceIPs()
        {
            tracer.TraceInformation("GetSupremaDeviceIPs(): Calling...");

			return GetDevice<IUtilityDevice>("driver=suprema").DetectDevicesIPs();
        }

        /// <summary>
        /// Returns 1 when the device answers. When it does not, the device is removed and 0 is
        /// returned. On an exception the device is also removed and the exception is rethrown.
        /// </summary>
        public int IsAlive(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("IsAlive(device={0}): Calling...", _device.ID);
				IAvailableDevice _availableDevice = GetValidDevice<IAvailableDevice>(_device.ID);
                
				if (!_availableDevice.IsAlive())
				{
					
					tracer.TraceInformation("IsAlive(device={0}): Removing device from dictionari", _device.ID);
					// THE DEVICE LOOSE CONEXION, SO MUST BE REMOVED FROM THE LIST AND DISPOSED
					RemoveDevice(_availableDevice);
					return 0;
				}

				return 1;
            }
            catch (Exception e)
            {
				// The device is looked up again here. If that lookup throws, its exception
				// replaces the original one and nothing is removed.
				IAvailableDevice _availableDevice = GetValidDevice<IAvailableDevice>(_device.ID);
				// THE DEVICE LOOSE CONEXION, SO MUST BE REMOVED FROM THE LIST AND DISPOSED
				RemoveDevice(_availableDevice);

				tracer.TraceEvent(TraceEventType.Error, 0, "IsAlive: {0}", e.ToString());
				throw;
            }
        }

        /// <summary>
        /// Creates a RealtimeInfo only when the scanner has none, and creating it hooks the
        /// scanner's events. On a repeated start rtInfo stays null, so the registration and backlog
        /// steps run once per scanner until it is stopped. Verification scanning is started in
        /// every case.
        /// </summary>
        public bool StartRealtimeNotification(RemoteDevice _device, string url)
        {
            try
            {
                tracer.TraceInformation("StartRealtimeNotification(device={0}, url={1}): Calling...", _device.ID, url);
				IScannerDevice _scanner = GetValidDevice<IScannerDevice>(_device.ID);
                RealtimeInfo rtInfo = null;
                lock (rtNotifScans)
                    if (!rtNotifScans.ContainsKey(_scanner))
                        rtNotifScans[_scanner] = rtInfo = new RealtimeInfo(tracer, _device, _scanner, url);
                // Before pushing, the backlog check counts the events of all devices, while Notify
                // then sends only those of this device.
                if (rtInfo != null)
                {


					// Stored as online (type 0) with the current time in yyMMddHHmmss form.
					// OnScannedIncidenciesRealtime later stores only events at or after this time.
					// An existing online registration is kept unchanged, url and time included.
					RT_Device rt = new RT_Device(
						_device.ID,
						 DateTime.Now.ToString("yyMMddHHmmss"),
						url,
						0,
						0
						);
					if (!database.Rt_devices.Contains(rt))
					{

						database.Add_Device(rt);
					}


					// Send previous events to new registered realtime device
					if(database.Rt_events.Count > 0)

						rtInfo.Notify();
				}
					

                
				_scanner.StartScan(ScanMode.Verification);
                return true;
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "StartRealtimeNotification: {0}", e.ToString());
				throw;
            }
        }

        /// <summary>
        /// Does nothing unless the scanner has a RealtimeInfo. Otherwise it cancels the scan, waits
        /// one second, and for the device's online registration deletes it, removes the scanner
        /// from rtNotifScans and unhooks both threads. Offline registrations stay. It then restarts
        /// Verification scanning on every cached VirtualTerminal that is not running.
        /// </summary>
        public bool StopRealtimeNotification(RemoteDevice _device, string url)
        {
            try
            {
                tracer.TraceInformation("StopRealtimeNotification(device={0}, url={1}): Calling...", _device.ID, url);
				IScannerDevice _scanner = GetValidDevice<IScannerDevice>(_device.ID);
                bool registered;
                lock (rtNotifScans)
                    registered = rtNotifScans.ContainsKey(_scanner);
                if (registered)
				{
					_scanner.CancelScan();
					Thread.Sleep(1000);
					// The indexer returns a fresh list, so DeleteDevice replacing the collection
					// does not disturb this loop.
					foreach (RT_Device item in database.Rt_devices[_device.ID])
					{
						// If the device has no online row, the scanner stays in rtNotifScans and
						// remains hooked.
						if(item.Type==0)//Only delet de urls 
						{
							database.DeleteDevice(item);
							lock (rtNotifScans)
								rtNotifScans.Remove(_scanner);
							// Undoes what the RealtimeInfo of the start subscribed.
							_scanner.Scanned -= scanNotifThread.Notify;
							_scanner.SelectionEvents -= selectEventsNotifThread.Notify;
						}
					}	
				// Now we must check if one terminal without realtime url request its scanning mode
				List<IDevice> cached;
				// The device cache is copied under devicesAccess, so the terminals are started
				// outside that lock.
				lock (devicesAccess)
					cached = new List<IDevice>(clientsByDevice.Keys);
				foreach (IDevice item in cached)
					{
						if (item is VirtualTerminal)
						{
							if (!(item as VirtualTerminal).IsRunning())
								(item as VirtualTerminal).StartScan(ScanMode.Verification);
						}
					}


				}
                
                return true;
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "StopRealtimeNotification: {0}", e.ToString());
				throw;
            }
        }

		// return a list of the RT devices registered for the url, null if there is none
		public List<string> GetRealTimeDevices(string _url)
		{

			// Lists only online registrations whose url matches exactly, case included.
			List<string> _rt_devices = new List<string>();
			foreach (RT_Device item in database.Rt_devices)
			{
				if (item.Url == _url && item.Type == 0)
					_rt_devices.Add(item.Id_device);
			}
			if (_rt_devices.Count == 0)
				return null;
			return _rt_devices;
		}

        /// <summary>
        /// Scanner devices passed here get both notification threads hooked. Until realtime
        /// notification starts for them, the handlers find no RealtimeInfo and store nothing.
        /// </summary>
        protected override void OnNewDevice(IDevice device)
        {
            if(device is IScannerDevice)
                HookNotificationThreads(device as IScannerDevice);
        }

		/// <summary>
		/// The notification threads are subscribed once: each is removed first, since a realtime
		/// start or the servant may have subscribed it already, and each scan is handled once.
		/// </summary>
		protected static void HookNotificationThreads(IScannerDevice scanner)
		{
			// Removing a handler that was never added does nothing, so this order also works on a
			// scanner that is hooked for the first time.
			scanner.Scanned -= scanNotifThread.Notify;
			scanner.Scanned += scanNotifThread.Notify;
			scanner.SelectionEvents -= selectEventsNotifThread.Notify;
			scanner.SelectionEvents += selectEventsNotifThread.Notify;
		}


		/// <summary>
		/// The last incident passed on by OnScannedIncidenciesRealtime. An incident equal to it in
		/// all four values is dropped as a repeat. These fields are shared by all scanners, so an
		/// equal incident from a second scanner is dropped too.
		/// </summary>
		private static string user_Id = "";
		private static int notifi = -1;
		private static DateTime timeEvent = DateTime.MinValue;
		private static bool successfull = false;
		/// <summary>
		/// Handles a verification scan only while some realtime notification exists, only for a
		/// non-empty user id, only in Verification mode and only for a scanner in rtNotifScans. It
		/// stores the event, pushes it at once when online and restarts scanning if the scanner has
		/// stopped.
		/// </summary>
		protected static void OnScannedRealtime(IScannerDevice scanner, string _userId)
        {
			if (rtNotifScans.Count > 0)
			{
			if (_userId == null || _userId == "") return;
					if (scanner.GetMode() != ScanMode.Verification) return;
                tracer.TraceInformation("WebServant.OnScannedRealtime: Recovering realtime info...");
				RealtimeInfo _rtInfo = null;
                if (scanner != null)
                {
                    lock (rtNotifScans)
                        if (!rtNotifScans.TryGetValue(scanner, out _rtInfo))
						{
							return;
						}
					// Stored with type 0, identify 1 (null and empty ids returned earlier),
					// success 0, workcode -1 and the current local time.
					database.AddEvent(_rtInfo.Device.ID, _userId, 0, _userId == null ? 0 : 1, 0, -1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					// While offline, the event only waits in RT_EVENTS until the reconnect thread
					// sends it.
					if (online)
						_rtInfo.Notify();
                    // Restarts scanning when the scanner is no longer running, so the next scan is
                    // reported as well.
                    if (!scanner.IsRunning())
                    {
                        tracer.TraceInformation("WebServant.OnScannedRealtime: Restarting scanning...");
                        scanner.StartScan(ScanMode.Verification);
                    }
                }
            }
        }

		/// <summary>
		/// Handles incident events. Repeats are dropped, and, as in OnScannedRealtime, only
		/// scanners with a RealtimeInfo count. The event is stored only when the device has an
		/// online registration whose time is not later than the event's time.
		/// </summary>
		protected static void OnScannedIncidenciesRealtime(IScannerDevice scanner, string _userId, int _notif, DateTime _time_event, bool _success)
		{
			// The repeat check runs before anything else, even when no scanner is registered.
			if (user_Id == _userId && notifi == _notif && timeEvent == _time_event && successfull == _success) return;
			if (rtNotifScans.Count > 0)
			{
				// Quan un event es detectat pel meu servei, el passo als dispositius de línia que hagin estat donats d'alta com a realtime
				// aquests son qui faran la crida a lín web service per a ser notificats
				tracer.TraceInformation("WebServant.OnScannedIncidenciesRealtime: Recovering realtime info...");
				RealtimeInfo _rtInfo = null;
				if (scanner != null)
				{
					lock (rtNotifScans)
						if (!rtNotifScans.TryGetValue(scanner, out _rtInfo))
						{
							return;
						}
					RT_Device rtDevice = null;
					// When several online registrations are found, the last one in table order is
					// used.
					foreach (RT_Device item in database.Rt_devices[_rtInfo.Device.ID])
					{
						if (item.Type == 0)
							rtDevice = item;
					}
					if (rtDevice != null)
					{
						// Time has the form yyMMddHHmmss: the first two digits yy become the year
						// 2000 + yy, then month, day, hour, minute and second take two digits
						// each. A shorter or non-numeric value throws out of the handler.
						int year = Convert.ToInt32(rtDevice.Time.Substring(0, 2)) + 2000;
						int month = Convert.ToInt32(rtDevice.Time.Substring(2, 2));
						int day = Convert.ToInt32(rtDevice.Time.Substring(4, 2));
						int hour = Convert.ToInt32(rtDevice.Time.Substring(6, 2));
						int min = Convert.ToInt32(rtDevice.Time.Substring(8, 2));
						int sec = Convert.ToInt32(rtDevice.Time.Substring(10, 2));
						DateTime datet = new DateTime(year, month, day, hour, min, sec);

						// Events older than the registration are skipped and are not remembered as
						// the last incident, so they never block a later equal one.
						if (datet <= _time_event)
						{
							// success is stored as 1 or 0 and the notification code goes in the
							// workcode column. The event's own time is stored, not the current
							// time.
							database.AddEvent(_rtInfo.Device.ID, _userId, 0, _userId == null ? 0 : 1, Convert.ToInt32(_success), _notif, _time_event.ToString("yyyy-MM-dd HH:mm:ss"));
							if (online)
								_rtInfo.Notify();

							// Remembered only after the event has been stored.
							user_Id = _userId ;
							notifi = _notif ;
							timeEvent = _time_event;
							successfull = _success;
							if (!scanner.IsRunning())
							{
								tracer.TraceInformation("WebServant.OnScannedIncidenciesRealtime: Restarting scanning...");
								scanner.StartScan(ScanMode.Verification);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// This and the device calls that follow share one pattern: trace the call, look the device
        /// up with GetValidDevice as the interface needed, delegate to it, and on error trace it
        /// and either rethrow or return a fallback value.
        /// </summary>
        public DateTime GetTime(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetTime(device={0}): Calling...", _device.ID);
                return GetValidDevice<ILoggerDevice>(_device.ID).Time;
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetTime: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sets the clock through the Time property of the ILoggerDevice. Errors are rethrown.
        /// </summary>
        public void SetTime(RemoteDevice _device, DateTime _time)
        {
            try
            {
                tracer.TraceInformation("SetTime(device={0}, time={1}): Calling...", _device.ID, _time);
                GetValidDevice<ILoggerDevice>(_device.ID).Time = _time;
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetTime: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the log array exactly as the device gives it. Errors are rethrown.
        /// </summary>
        public LogItem[] GetLog(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetLog(device={0}): Calling...", _device.ID);
                return GetValidDevice<ILoggerDevice>(_device.ID).GetLog();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetLog: {0}", e.ToString());
                throw;
            }
        }

        public void RecordLog(RemoteDevice _device, LogItem item)
        {
            try
            {
                tracer.TraceInformation("RecordLog(device={0}, userID={1}, time={2}, workCode={3}, access={4}): Calling...", _device.ID, item.IDUser, item.Time, item.WorkCode, item.Access);
                GetValidDevice<ILoggerDevice>(_device.ID).RecordLog(item);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "RecordLog: {0}", e.ToString());
                throw;
            }
        }

        public void ClearLog(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("ClearLog(device={0}): Calling...", _device.ID);
                GetValidDevice<ILoggerDevice>(_device.ID).ClearLog();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ClearLog: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Failures are not rethrown here: the caller gets default(User), the same value as for a
        /// missing user.
        /// </summary>
        public User GetUser(RemoteDevice _device, string userID)
        {
            try
            {
                tracer.TraceInformation("GetUser(device={0}, userId={1}): Calling...", _device.ID, userID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUser(userID);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUser: {0}", e.ToString());
                return default(User);
            }
        }

        /// <summary>
        /// Returns default(User) when the device has no such user (null ID), when the stored
        /// password differs under ordinal string comparison, or on any error. On success, Password
        /// is cleared before the user is returned.
        /// </summary>
        public User Login(RemoteDevice _device, string userID, string password)
        {
            try
            {
                tracer.TraceInformation("Login(device={0}, userId={1}): Calling...", _device.ID, userID);
                User user = GetValidDevice<IStoreDevice>(_device.ID).GetUser(userID);
                if (user.ID == null || user.Password != password)
                    return default(User);
                user.Password = null;
                return user;
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Login: {0}", e.ToString());
                return default(User);
            }
        }

        /// <summary>
        /// Returns null on error instead of rethrowing.
        /// </summary>
        public User[] GetUsers(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetUsers(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUsers();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUsers: {0}", e.ToString());
                return null;
            }
        }

        public Fingerprints[] GetUserFingerprints(RemoteDevice _device, string _id)
        {
            try
            {
                tracer.TraceInformation("GetUserFingerprints(device={0}, userID={1}): Calling...", _device.ID, _id);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUserFingerprints(_id);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUserFingerprints: {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// _fingers.Length is read for the trace, so a null array throws before the device is
        /// called. The error is rethrown.
        /// </summary>
        public void CreateUser(RemoteDevice _device, User _user, Fingerprints[] _fingers)
        {
            try
            {
                tracer.TraceInformation("CreateUser(device={0}, userID={1}, fingers={2}): Calling...", _device.ID, _user.ID, _fingers.Length);
                GetValidDevice<IStoreDevice>(_device.ID).CreateUser(_user, _fingers);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CreateUser: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// _user.Length is read for the trace, so a null array throws before the device is called.
        /// </summary>
        public void CreateUsers(RemoteDevice _device, User[] _user, Fingerprints[][] _fingers)
        {
            try
            {
                tracer.TraceInformation("CreateUsers(device={0}, users={1}): Calling...", _device.ID, _user.Length);
                GetValidDevice<IStoreDevice>(_device.ID).CreateUsers(_user, _fingers);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CreateUsers: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Errors are traced and swallowed, so the caller cannot tell a failed delete from a
        /// successful one. DeleteAllUsers and the schedule writes below behave the same way.
        /// </summary>
        public void DeleteUser(RemoteDevice _device, string _id)
        {
            try
            {
                tracer.TraceInformation("DeleteUser(device={0}, userID={1}): Calling...", _device.ID, _id);
                GetValidDevice<IStoreDevice>(_device.ID).DeleteUser(_id);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteUser: {0}", e.ToString());
            }
        }

        public void DeleteAllUsers(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("DeleteAllUsers(device={0}): Calling...", _device.ID);
                GetValidDevice<IStoreDevice>(_device.ID).DeleteAllUsers();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteAllUsers: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Returns null on error.
        /// </summary>
        public Schedule[] GetSchedules(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetSchedules(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetSchedules();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetSchedules: {0}", e.ToString());
                return null;
            }
        }

        public void CreateSchedule(RemoteDevice _device, Schedule _schedule)
        {
            try
            {
                tracer.TraceInformation("CreateSchedule(device={0}, scheduleID={1}): Calling...", _device.ID, _schedule.ID);
                GetValidDevice<IStoreDevice>(_device.ID).CreateSchedule(_schedule);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CreateSchedule: {0}", e.ToString());
            }
        }

        public void DeleteSchedule(RemoteDevice _device, long _id)
        {
            try
            {
                tracer.TraceInformation("DeleteSchedule(device={0}, scheduleID={1}): Calling...", _device.ID, _id);
                GetValidDevice<IStoreDevice>(_device.ID).DeleteSchedule(_id);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteSchedule: {0}", e.ToString());
            }
        }

        public void DeleteAllSchedules(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("DeleteAllSchedules(device={0}): Calling...", _device.ID);
                GetValidDevice<IStoreDevice>(_device.ID).DeleteAllSchedules();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteAllSchedules: {0}", e.ToString());
            }
        }

        public void SetUserSchedule(RemoteDevice _device, string _idUser, long _idSchedule)
        {
            try
            {
                tracer.TraceInformation("SetUserSchedule(device={0}, userID={1}, scheduleID={2}): Calling...", _device.ID, _idUser, _idSchedule);
                GetValidDevice<IStoreDevice>(_device.ID).SetUserSchedule(_idUser, _idSchedule);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetUserSchedule: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Returns -1 on error.
        /// </summary>
        public long GetUserSchedule(RemoteDevice _device, string _idUser)
        {
            try
            {
                tracer.TraceInformation("GetUserSchedule(device={0}, userID={1}): Calling...", _device.ID, _idUser);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUserSchedule(_idUser);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUserSchedule: {0}", e.ToString());
                return -1;
            }
        }

        /// <summary>
        /// This call and the next three count queries return -1 on any error.
        /// </summary>
        public int GetUsersCount(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetUsersCount(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUsersCount();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUsersCount: {0}", e.ToString());
                return -1;
            }
        }

        public int GetUsersCapacity(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetUsersCapacity(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetUsersCapacity();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUsersCapacity: {0}", e.ToString());
                return -1;
            }
        }

        public int GetTemplatesCount(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetTemplatesCount(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetTemplatesCount();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetTemplatesCount: {0}", e.ToString());
                return -1;
            }
        }

        public int GetTemplatesCapacity(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetTemplatesCapacity(device={0}): Calling...", _device.ID);
                return GetValidDevice<IStoreDevice>(_device.ID).GetTemplatesCapacity();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetTemplatesCapacity: {0}", e.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Virtual, like the other scan calls. CheckRTDevices uses it to restart offline
        /// registrations.
        /// </summary>
        public virtual void Scan(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("Scan(device={0}): Calling...", _device.ID);
                GetValidDevice<IScannerDevice>(_device.ID).StartScan(ScanMode.Verification);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Scan: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Cancels any scan in progress, a realtime verification scan included, waits one second
        /// and starts enrollment. OnScannedRealtime ignores scans outside Verification mode, so
        /// realtime events stop until Verification scanning starts again.
        /// </summary>
        public virtual void ScanForEnrollment(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("ScanForEnrollment(device={0}): Calling...", _device.ID);
                GetValidDevice<IScannerDevice>(_device.ID).CancelScan();
                Thread.Sleep(1000);
                GetValidDevice<IScannerDevice>(_device.ID).StartScan(ScanMode.Enrollment);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ScanForEnrollment: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Identify-mode scans are not stored by OnScannedRealtime, which handles only Verification
        /// mode.
        /// </summary>
        public virtual void ScanForIdentify(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("Scan(device={0}): Calling...", _device.ID);
                GetValidDevice<IScannerDevice>(_device.ID).StartScan(ScanMode.Identify);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Scan: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Maps the last result and the mode to OldScanState numbers. A result belonging to another
        /// mode reports Idle; for example, Enroll2 in Verification mode gives Idle. With no result,
        /// a running scanner reports ScanningForVerification in Verification mode and
        /// ScanningForEnrollment in any other mode. Results not listed report ScanError.
        /// </summary>
        public virtual int GetScanState(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetScanState(device={0}): Calling...", _device.ID);
                IScannerDevice _scanner = GetValidDevice<IScannerDevice>(_device.ID);
                switch (_scanner.GetLastResult())
                {
                    case ScanResult.None:
                        if (_scanner.IsRunning())
                        {
                            if (_scanner.GetMode() == ScanMode.Verification) return (int)OldScanState.ScanningForVerification;
                            return (int)OldScanState.ScanningForEnrollment;
                        }
                        return (int)OldScanState.Idle;
                    case ScanResult.Success:
                        if (_scanner.GetMode() == ScanMode.Verification) return (int)OldScanState.Scan4VerSuccess;
                        return (int)OldScanState.Scan4EnrSuccess;
                    case ScanResult.Enroll1:
                        if (_scanner.GetMode() == ScanMode.Enrollment) return (int)OldScanState.Enroll1;
                        return (int)OldScanState.Idle;
                    case ScanResult.Enroll2:
                        if (_scanner.GetMode() == ScanMode.Enrollment) return (int)OldScanState.Enroll2;
                        return (int)OldScanState.Idle;
                    case ScanResult.Enroll3:
                        if (_scanner.GetMode() == ScanMode.Enrollment) return (int)OldScanState.Enroll3;
                        return (int)OldScanState.Idle;
                    case ScanResult.SaveAndContinue:
                        if (_scanner.GetMode() == ScanMode.Enrollment) return (int)OldScanState.SaveAndContinue;
                        return (int)OldScanState.Idle;
                    case ScanResult.SaveAndContinue1:
                        if (_scanner.GetMode() == ScanMode.Enrollment) return (int)OldScanState.SaveAndContinue1;
                        return (int)OldScanState.Idle;
                    case ScanResult.Identify:
                        if (_scanner.GetMode() == ScanMode.Identify) return (int)OldScanState.Identify;
                        return (int)OldScanState.Idle;
                    default:
                        return (int)OldScanState.ScanError;
                }
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetScanState: {0}", e.ToString());
                throw;
            }
        }

        public virtual void CancelScan(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("CancelScan(device={0}): Calling...", _device.ID);
                GetValidDevice<IScannerDevice>(_device.ID).CancelScan();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CancelScan: {0}", e.ToString());
                throw;
            }
        }

        public string ReadLastScanTemplate(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("ReadLastScanTemplate(device={0}): Calling...", _device.ID);
                return GetValidDevice<IScannerDevice>(_device.ID).GetLastTemplate();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ReadLastScanTemplate: {0}", e.ToString());
                throw;
            }
        }

        public string ReadLastScanUserId(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("ReadLastScanUserId(device={0}): Calling...", _device.ID);
                return GetValidDevice<IScannerDevice>(_device.ID).GetLastUser();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ReadLastScanUserId: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// This query and the next two have no try/catch, so lookup errors reach the caller without
        /// being traced.
        /// </summary>
        public bool IsScanning(RemoteDevice _device)
        {
            return GetValidDevice<IScannerDevice>(_device.ID).IsRunning();
        }

        public ScanMode GetScanMode(RemoteDevice _device)
        {
            return GetValidDevice<IScannerDevice>(_device.ID).GetMode();
        }

        public ScanResult GetLastScanResult(RemoteDevice _device)
        {
            return GetValidDevice<IScannerDevice>(_device.ID).GetLastResult();
        }

        /// <summary>
        /// _delay is passed on unchanged; the device interprets it.
        /// </summary>
        public void OpenRelay(RemoteDevice _device, int _delay)
        {
            try
            {
                tracer.TraceInformation("OpenRelay(device={0}, delay={1}): Calling...", _device.ID, _delay);
                GetValidDevice<IRelayDevice>(_device.ID).OpenRelay(_delay);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "OpenRelay: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Starts identification on the device itself through IMatcherOnDevice, apart from the scan
        /// modes above.
        /// </summary>
        public virtual void StartIdentify(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("StartIdentify(device={0}): Calling...", _device.ID);
                GetValidDevice<IMatcherOnDevice>(_device.ID).StartIdentify();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "StartIdentify: {0}", e.ToString());
                throw;
            }
        }

        public virtual void StopIdentify(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("StopIdentify(device={0}): Calling...", _device.ID);
                GetValidDevice<IMatcherOnDevice>(_device.ID).StopIdentify();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "StopIdentify: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Both Connect overloads delegate to INetDevice and keep the device in the cache.
        /// </summary>
        public void Connect(RemoteDevice _device, string _ip)
        {
            try
            {
                tracer.TraceInformation("Connect(device={0}, ip={1}): Calling...", _device.ID, _ip);
                GetValidDevice<INetDevice>(_device.ID).Connect(_ip);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Connect: {0}", e.ToString());
                throw;
            }
        }

        public void Connect(RemoteDevice _device, string _ip, long _port)
        {
            try
            {
                tracer.TraceInformation("Connect(device={0}, ip={1}, port={2}): Calling...", _device.ID, _ip, _port);
                GetValidDevice<INetDevice>(_device.ID).Connect(_ip, _port);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Connect: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// After disconnecting, the device is looked up again and passed to RemoveDevice, as
        /// IsAlive does for a device that does not answer. SwitchOff, Restart and SetIP do the same
        /// after their command.
        /// </summary>
        public void Disconnect(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("Disconnect(device={0}): Calling...", _device.ID);
                GetValidDevice<INetDevice>(_device.ID).Disconnect();
                RemoveDevice(GetValidDevice<INetDevice>(_device.ID));
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Disconnect: {0}", e.ToString());
                throw;
            }
        }

        public void SwitchOff(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("SwitchOff(device={0}): Calling...", _device.ID);
                GetValidDevice<INetDevice>(_device.ID).SwitchOff();
                RemoveDevice(GetValidDevice<INetDevice>(_device.ID));
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SwitchOff: {0}", e.ToString());
                throw;
            }
        }

        public void Restart(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("Restart(device={0}): Calling...", _device.ID);
                GetValidDevice<INetDevice>(_device.ID).Restart();
                RemoveDevice(GetValidDevice<INetDevice>(_device.ID));
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Restart: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Unlike Disconnect, this call keeps the device in the cache.
        /// </summary>
        public void Escape(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("Escape(device={0}): Calling...", _device.ID);
                GetValidDevice<INetDevice>(_device.ID).Escape();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Escape: {0}", e.ToString());
                throw;
            }
        }

        public string GetFirmwareVersion(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetFirmwareVersion(device={0}): Calling...", _device.ID);
                return GetValidDevice<INetDevice>(_device.ID).GetFirmwareVersion();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetFirmwareVersion: {0}", e.ToString());
                throw;
            }
        }

        public void SetIP(RemoteDevice _device, string _ip)
        {
            try
            {
                tracer.TraceInformation("SetIP(device={0}, ip={1}): Calling...", _device.ID, _ip);
                GetValidDevice<INetDevice>(_device.ID).SetIP(_ip);
                RemoveDevice(GetValidDevice<INetDevice>(_device.ID));
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetIP: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// The image bytes are passed to the device unchanged.
        /// </summary>
        public void SetBackground(RemoteDevice _device, byte[] _image)
        {
            try
            {
                tracer.TraceInformation("SetBackground(device={0}): Calling...", _device.ID);
                GetValidDevice<IDisplayDevice>(_device.ID).SetBackground(_image);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetBackground: {0}", e.ToString());
                throw;
            }
        }

        public void SetUserInfo(RemoteDevice _device, string _id, string _dept, string _message, int _duration, byte[] _image)
        {
            try
            {
                tracer.TraceInformation("SetUserInfo(device={0}, userID={1}, dept={2}, message={3}, duration={4}): Calling...", _device.ID, _id, _dept, _message, _duration);
                GetValidDevice<IDisplayDevice>(_device.ID).SetUserInfo(_id, _dept, _message, _duration, _image);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetUserInfo: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// The ref arguments are filled in by the device, and the returned bool is the device's own
        /// result.
        /// </summary>
        public bool GetUserInfo(RemoteDevice _device, string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image)
        {
            try
            {
                tracer.TraceInformation("GetUserInfo(device={0}, userId={1}): Calling...", _device.ID, _id);
                return GetValidDevice<IDisplayDevice>(_device.ID).GetUserInfo(_id, ref _dept, ref _message, ref _duration, ref _image);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetUserInfo: {0}", e.ToString());
                throw;
            }
        }

        public void SetEvent(RemoteDevice _device, int _key, Event _event)
        {
            try
            {
                tracer.TraceInformation("SetEvent(device={0}, event.key={1}, message={2}, relay={3}): Calling...", _device.ID, _key, _event.message, _event.relay);
                GetValidDevice<IDisplayDevice>(_device.ID).SetEvent(_key, _event);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetEvent: {0}", e.ToString());
                throw;
            }
        }

        public void SetEvents(RemoteDevice _device, EventRecord[] _events)
        {
            try
            {
                tracer.TraceInformation("SetEvents(device={0}: Calling...", _device.ID);
                GetValidDevice<IDisplayDevice>(_device.ID).SetEvents(_events);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SetEvents: {0}", e.ToString());
                throw;
            }
        }

        public Event GetEvent(RemoteDevice _device, int _key)
        {
            try
            {
                tracer.TraceInformation("GetEvent(device={0}, event.key={1}): Calling...", _device.ID, _key);
                return GetValidDevice<IDisplayDevice>(_device.ID).GetEvent(_key);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetEvent: {0}", e.ToString());
                throw;
            }
        }

        public EventRecord[] GetEvents(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetEvents(device={0}): Calling...", _device.ID);
                return GetValidDevice<IDisplayDevice>(_device.ID).GetEvents();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetEvents: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Deletes a display event on the device by key. It has nothing to do with
        /// Database.DeleteEvent, which removes stored realtime events.
        /// </summary>
        public bool DeleteEvent(RemoteDevice _device, int _key)
        {
            try
            {
                tracer.TraceInformation("DeleteEvent(device={0}, key={1}): Calling...", _device.ID, _key);
                return GetValidDevice<IDisplayDevice>(_device.ID).DeleteEvent(_key);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteEvent: {0}", e.ToString());
                throw;
            }
        }

        public bool DeleteAllEvents(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("DeleteAllEvents(device={0}): Calling...", _device.ID);
                return GetValidDevice<IDisplayDevice>(_device.ID).DeleteAllEvents();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "DeleteAllEvents: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the card number as decimal text of the unsigned value.
        /// </summary>
        public string GetCardId(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetCardId(device={0}): Calling...", _device.ID);
                uint _card = GetValidDevice<ICardReaderDevice>(_device.ID).ReadCard();
                return _card.ToString();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetCardId: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// The card scan calls use GetDevice rather than GetValidDevice. Progress is read with
        /// GetCardScanState and the result with ReadLastCardScanNumber.
        /// </summary>
        public void CardScan(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("CardScan(device={0}): Calling...", _device.ID);
                GetDevice<ICardReaderDevice>(_device.ID).CardScan();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CardScan: {0}", e.ToString());
                throw;
            }
        }

        public int GetCardScanState(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("GetCardScanState(device={0}): Calling...", _device.ID);
                return GetDevice<ICardReaderDevice>(_device.ID).GetCardScanState();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "GetCardScanState: {0}", e.ToString());
                throw;
            }
        }

        public void CancelCardScan(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("CancelCardScan(device={0}): Calling...", _device.ID);
                GetDevice<ICardReaderDevice>(_device.ID).CancelCardScan();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CancelCardScan: {0}", e.ToString());
                throw;
            }
        }

        public string ReadLastCardScanNumber(RemoteDevice _device)
        {
            try
            {
                tracer.TraceInformation("ReadLastCardScanNumber(device={0}): Calling...", _device.ID);
                return GetDevice<ICardReaderDevice>(_device.ID).ReadLastCardScanNumber();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ReadLastCardScanNumber: {0}", e.ToString());
                throw;
            }
        }

		/// <summary>
		/// Holds what is needed to push the stored events of one scanner to its url. One instance
		/// exists per scanner in rtNotifScans.
		/// </summary>
		protected class RealtimeInfo
        {
            protected readonly RemoteDevice device;
            protected readonly string url;
            protected IScannerDevice scanner;
			protected TraceSource tracer;

            /// <summary>
            /// Hooks the notification threads at once, so building the object subscribes the
            /// scanner. With a null scanner nothing is hooked.
            /// </summary>
            public RealtimeInfo(TraceSource _tracer, RemoteDevice _device, IScannerDevice _scanner, string _url)
            {
                device = _device;
                url = _url;
				tracer = _tracer;

				if (_scanner != null)
				{
					scanner = _scanner;
					if (scanner != null)
						HookNotificationThreads(scanner);
				}
			}

            public RemoteDevice Device
            {
                get { return device; }
            }


            /// <summary>
            /// Sends each stored event of this device as its own POST to the url, in collection
            /// order, and deletes the ones that got a response. When every send succeeds, online
            /// turns on. A WebException stops the loop at the failing event, turns online off and
            /// makes sure the reconnect thread runs.
            /// </summary>
            public void Notify()
            {
   				// Numbers of the events delivered in this call; the finally block deletes them.
   				List<int> eventsEmesos = new List<int>();
				WebRequest _request = null;
                WebResponse _response = null;
                Stream _requestStream = null;
                Stream _responseStream = null;
                StreamReader _responseReader = null;

                try
                {
					// The loop reads the collection as it stands. Deletions wait for the finally
					// block, which replaces the collection afterwards.
					foreach(RT_Event item in database.Rt_events)
					{
						if (item.Id_device == device.ID)
						{
							
							// A new request is created for each event, since a WebRequest serves
							// only one request.
							_request = WebRequest.Create(url);
							_request.ContentType = "application/x-www-form-urlencoded";
							_request.Method = "POST";

							// eg:  id=545466&terminalId=475985&timeStamp=28.05.2014 16:13&event=3&workcode=3&identify=1

							string _postData = String.Format("id={0}&type={1}&identify={2}&success={3}&workcode={4}&terminalId={5}&timeStamp={6}&event={7}",
														item.Id_user, item.Type, item.Identify, item.Success, item.Workcode, item.Id_device, item.Time, item.Id_event);


							// For user U on device D with event 6, the body reads
							// id=U&type=0&identify=1&success=0&workcode=-1&terminalId=D&timeStamp=(stored
							// time)&event=6. ASCII encoding turns characters outside ASCII into
							// question marks.
							byte[] _byteArray = Encoding.ASCII.GetBytes(_postData);

							// ContentLength must be set before the request stream is opened.
							_request.ContentLength = _byteArray.Length;

							

							_requestStream = _request.GetRequestStream();
							_requestStream.Write(_byteArray, 0, _byteArray.Length);
							_requestStream.Close();

							// For an HTTP request, an error status raises WebException here, so
							// that event is not counted as sent.
							_response = _request.GetResponse();

							_responseStream = _response.GetResponseStream();

							_responseReader = new StreamReader(_responseStream);
							string webResponse = _responseReader.ReadToEnd();
							_responseReader.Close();
							_response.Close();

							tracer.TraceInformation("WebServant.RealtimeInfo.Notify: Web response: {0}", webResponse);
							
							// Added only after the response has been read in full.
							eventsEmesos.Add(item.Id_event);

						}
					}
					// Also reached when there was nothing to send.
					online = true;
					// On the reconnect thread itself the state is Running, so a successful push
					// made from OnReconnect ends that thread. A thread asleep between rounds is
					// not Running and is left alone.
					if (reconnect.ThreadState == System.Threading.ThreadState.Running)
						reconnect.Abort();
	            }
                catch (WebException e)
                {
					tracer.TraceEvent(TraceEventType.Error, 0, "WebServant.RealtimeInfo.Notify: Error {0}", e.ToString());
					online = false;
					// A thread with the Stopped or Aborted bit set cannot be started again, so a
					// new one replaces it.
					if ((reconnect.ThreadState & (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Aborted)) != 0)
						reconnect = new Thread(OnReconnect);
					// The thread is started only when it is still unstarted; one that is already
					// looping keeps going.
					if (reconnect.ThreadState == System.Threading.ThreadState.Unstarted)
						reconnect.Start();
				}
                finally
				{
					// The events sent are deleted even when a later request fails, so none is sent twice.
					foreach (int item in eventsEmesos)
					{
						// Other exception types are not caught here, but this finally block still
						// deletes the events sent before them.
						database.DeleteEvent(item, device.ID);
					}
					// These calls matter only when an exception left a handle open. Closing a
					// stream that is already closed does nothing.
					if (_responseReader != null) _responseReader.Close();
					if (_responseStream != null) _responseStream.Close();
					if (_response != null) _response.Close();
					if (_requestStream != null) _requestStream.Close();
				}
			}
		}
	}
}
