/*
 * Stores users and fingerprint templates for Suprema matching in three ways. Suprema_StoreDevice
 * keeps them in a Suprema UFDatabase opened from a connection string and reads a single user
 * across finger slots 0 to 9. Suprema_StoMatchDev keeps everything in memory: each UserInfo
 * records which positions of a shared TemplateArray hold its templates, and Identify maps the
 * matcher's index back to a user through that array. Suprema_StoMatchDev_VTDB writes through to a
 * VT_StoreDevice over SQLite and mirrors its SupremaUFS templates in memory. It keeps that copy
 * current from its own writes and from Update calls sent by a change notifier. Templates always
 * arrive and leave as Base64 strings and are decoded to bytes for storage and matching.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.SQLite;

using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTCore;

using SUPREMA = Suprema;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Suprema {
	/// <summary>
	/// Wraps one open UFDatabase, which Dispose closes; if Dispose is never called, the finalizer
	/// closes it.
	/// </summary>
	public class Suprema_StoreDevice : IStoreDevice, IDisposable {
		private SUPREMA.UFDatabase db;
		private Boolean disposed;

		/// <summary>
		/// Scratch buffer shared by GetUser and GetUsers, allocated on first use with
		/// MAX_TEMPLATE_SIZE bytes. Those methods read only IDs and names, so what lands in the
		/// buffer is never kept.
		/// </summary>
		private byte[] template;
		const int MAX_TEMPLATE_SIZE = 1024;

		/// <summary>
		/// Opens or creates the database at connString. Any status other than OK throws, with that
		/// status in the message, so construction fails instead of leaving an unopened database.
		/// </summary>
		public Suprema_StoreDevice(String connString) {
			db = new SUPREMA.UFDatabase();
			var sts = db.Open(connString, null, null);
			if (sts != SUPREMA.UFD_STATUS.OK) throw new Exception("Error when trying to open/create Suprema database in " + connString + ". Status returned: " + sts.ToString());
		}
		~Suprema_StoreDevice() {
			Dispose();
		}
		/// <summary>
		/// The disposed flag makes a second call return without closing again.
		/// </summary>
		public void Dispose() {
			if (disposed) return;
			disposed = true;
			db.Close();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Tries finger slots 0 through 9 in turn and returns on the first slot that answers OK,
		/// using the name stored with it. If no slot answers OK, it throws.
		/// </summary>
		public User GetUser(string _id) {
			if (template == null) template = new byte[MAX_TEMPLATE_SIZE];

			int templateSize;
			string userName;
			for (int i = 0; i < 10; i++) {
				SUPREMA.UFD_STATUS sts = db.GetDataByUserInfo(_id, i, template, out templateSize, template, out templateSize, out userName);
				if (sts == SUPREMA.UFD_STATUS.OK) {
					return new User { ID = _id, Name = userName };
				}
			}
			throw new Exception("Error while retriving user information for id=" + _id + ".");
		}
		/// <summary>
		/// Reads one record per database index, from 0 to GetUsersCount() - 1, and throws on the
		/// first index that does not return OK.
		/// </summary>
		public User[] GetUsers() {
			if (template == null) template = new byte[MAX_TEMPLATE_SIZE];
			var users = new User[GetUsersCount()];
			for (int i = 0; i < users.Length; i++) {
				int finger;
				string id;
				int templateSize, template2Size;
				string userName;
				SUPREMA.UFD_STATUS sts = db.GetDataByIndex(i, out finger, out id, out templateSize, template, out template2Size, template, out template2Size, out userName);
				if (sts != SUPREMA.UFD_STATUS.OK) throw new Exception("Error while retriving user information at index " + i.ToString() + ". Status returned: " + sts.ToString());
				users[i] = new User();
				users[i].ID = id;
				users[i].Name = userName;
			}
			return users;
		}
		/// <summary>
		/// Each finger needs one or two Base64 templates. Zero throws, and three or more add
		/// nothing. A finger the database rejects throws too. Fingers earlier in the array are
		/// already stored when a later one throws.
		/// </summary>
		public void CreateUser(User _user, Fingerprints[] _fingers) {
			foreach (var f in _fingers) {
				var sts = SUPREMA.UFD_STATUS.OK;
				if (f.Templates.Length == 0) throw new Exception("Invalid user "+_user.Name+" information: No templates for finger " + f.Finger.ToString());
				else if (f.Templates.Length == 1) {
					var t1 = Convert.FromBase64String(f.Templates[0]);
					sts = db.AddData(_user.ID, f.Finger, t1, t1.Length, null, 0, _user.Name);
				} else if (f.Templates.Length == 2) {
					var t1 = Convert.FromBase64String(f.Templates[0]);
					var t2 = Convert.FromBase64String(f.Templates[1]);
					sts = db.AddData(_user.ID, f.Finger, t1, t1.Length, t2, t2.Length, _user.Name);
				}
				if (sts != SUPREMA.UFD_STATUS.OK) throw new Exception("Error while storing finger " + f.Finger.ToString() + " of user " + _user.ID + ". Status returned: " + sts.ToString());
			}
		}
		public void CreateUsers(User[] _user, Fingerprints[][] _fingers) {
			for (int i = 0; i < _user.Length; i++) CreateUser(_user[i], _fingers[i]);
		}
		/// <summary>
		/// DeleteUser and DeleteAllUsers report the database status as a bool: true only for OK.
		/// </summary>
		public bool DeleteUser(string _id) {
			return db.RemoveDataByUserID(_id) == SUPREMA.UFD_STATUS.OK;
		}
		public bool DeleteAllUsers() {
			return db.RemoveAllData() == SUPREMA.UFD_STATUS.OK;
		}
		/// <summary>
		/// Returns -1 when the database cannot report a count.
		/// </summary>
		public int GetUsersCount() {
			int count;
			return db.GetDataNumber(out count) != SUPREMA.UFD_STATUS.OK ? -1 : count;
		}
		/// <summary>
		/// Capacities and template counts are not read from the database. These members return
		/// fixed values, and the schedule members return null or 0, or do nothing.
		/// </summary>
		public int GetUsersCapacity() {
			return -1;
		}

		public Schedule[] GetSchedules() {
			return null;
		}
		public void CreateSchedule(Schedule _schedule) {
		}
		public void DeleteSchedule(long _id) {
		}
		public void DeleteAllSchedules() {
		}
		public void SetUserSchedule(string _idUser, long _idSchedule) {
		}
		public long GetUserSchedule(string _idUser) {
			return 0;
		}

		/// <summary>
		/// Collects every finger slot from 0 to 9 that returns OK. A slot whose second template
		/// size is 0 gives a Fingerprints with one template; otherwise it gives two. Example: slots
		/// 1 and 6 with sizes (400, 0) and (400, 380) give finger 1 with one template and finger 6
		/// with two.
		/// </summary>
		public Fingerprints[] GetUserFingerprints(string _idUser) {
			var t1 = new byte[MAX_TEMPLATE_SIZE];
			var t2 = new byte[MAX_TEMPLATE_SIZE];
			var lstFP = new List<Fingerprints>();
			for (int i = 0; i < 10; i++) {
				int t1Size = 0, t2Size = 0;
				string userName;
				if (db.GetDataByUserInfo(_idUser, i, t1, out t1Size, t2, out t2Size, out userName) == SUPREMA.UFD_STATUS.OK) {
					// Every slot reuses t1 and t2. Array.Resize trims to the reported size, making
					// a new array unless the size is already MAX_TEMPLATE_SIZE. The Base64 strings
					// are built before the next slot overwrites the buffers.
					var fpT1 = t1;
					var fpT2 = t2;
					Array.Resize(ref fpT1, t1Size);
					Array.Resize(ref fpT2, t2Size);

					var fp = new Fingerprints();
					fp.Finger = i;
					if (t2Size != 0) {
						fp.Count = 2;
						fp.Templates = new string[] { Convert.ToBase64String(fpT1), Convert.ToBase64String(fpT2) };
					} else {
						fp.Count = 1;
						fp.Templates = new string[] { Convert.ToBase64String(fpT1) };
					}
					lstFP.Add(fp);
				}
			}
			return lstFP.ToArray();
		}
		public int GetTemplatesCount() {
			return 0;
		}
		public int GetTemplatesCapacity() {
			return -1;
		}
	}


	/// <summary>
	/// Keeps users and templates only in memory and matches against that same data, so nothing
	/// outlives the instance.
	/// </summary>
	internal class Suprema_StoMatchDev : IStoreDevice, IMatcherUsingDevice {
		/// <summary>
		/// Links one stored template to its finger number and to its position in the shared
		/// TemplateArray.
		/// </summary>
		class TemplateInfo {
			public int fingerNumber;
			public int templatePosition;
			public TemplateInfo(int fingerNumber, int templatePosition) {
				this.fingerNumber = fingerNumber;
				this.templatePosition = templatePosition;
			}
		}

		class UserInfo {
			public User user;
			public List<TemplateInfo> tempInfoList;

			/// <summary>
			/// Appends every template of every finger to tempArray in order and records each
			/// returned position. Later lookups find the user's templates by position in the shared
			/// array.
			/// </summary>
			public UserInfo(User user, Fingerprints[] fps, TemplateArray tempArray) {
				this.user = user;
				this.tempInfoList = new List<TemplateInfo>();
				foreach (var fp in fps) {
					for (int i = 0; i < fp.Templates.Length; i++) {
						var templatePosition = tempArray.Add(Convert.FromBase64String(fp.Templates[i]), this);
						tempInfoList.Add(new TemplateInfo(fp.Finger, templatePosition));
					}
				}
			}

			/// <summary>
			/// Rebuilds Fingerprints from the recorded positions. Fingers appear in the order first
			/// seen, and templates keep their stored order. Example: entries for fingers 3, 3 and 7
			/// give two entries: finger 3 with two templates and finger 7 with one.
			/// </summary>
			public Fingerprints[] GetFingerprints(TemplateArray tempArray) {
				//Calculo de cantidad de fingerprints
				var lstFinger = new List<int>();
				foreach (var tf in tempInfoList) if (!lstFinger.Contains(tf.fingerNumber)) lstFinger.Add(tf.fingerNumber);
				var fpList = new Fingerprints[lstFinger.Count];

				//Calculo de templates por fingerprint
				foreach (var tf in tempInfoList) {
					var fpIdx = lstFinger.IndexOf(tf.fingerNumber);
					// The entry is read out, grown by one template and then written back to fpList
					// at the same index.
					var fp = fpList[fpIdx];
					fp.Finger = tf.fingerNumber;
					if (fp.Templates == null) {
						fp.Count = 1;
						fp.Templates = new String[1];
					} else {
						fp.Count = fp.Templates.Length + 1;
						var tempArr = fp.Templates;
						Array.Resize(ref tempArr, fp.Count);
						fp.Templates = tempArr;
					}
					fp.Templates[fp.Count - 1] = Convert.ToBase64String(tempArray[tf.templatePosition]);
					fpList[fpIdx] = fp;
				}

				return fpList;
			}
		}

		/// <summary>
		/// Grows items and sizes by one slot on each Add, so positions stay fixed and are not
		/// reused until Clear. dicUserByIdx maps each position to the UserInfo that added it.
		/// </summary>
		class TemplateArray {
			byte[][] items;
			int[] sizes;
			int count;
			Dictionary<int, UserInfo> dicUserByIdx;

			public TemplateArray() {
				Clear();
			}

			/// <summary>
			/// Returns the new position, which equals the count before the call; for example, the
			/// third template added gets 2.
			/// </summary>
			public int Add(byte[] temp, UserInfo userInfo) {
				var idx = count++;
				Array.Resize(ref items, count);
				Array.Resize(ref sizes, count);
				items[idx] = temp;
				sizes[idx] = temp.Length;
				dicUserByIdx.Add(idx, userInfo);
				return idx;
			}

			public byte[] this[int index] {
				get { return items[index]; }
			}
			public int GetSize(int index) {
				return sizes[index];
			}
			public UserInfo GetUserInfo(int index) {
				return dicUserByIdx[index];
			}
			/// <summary>
			/// Items and Sizes expose the live arrays, whose length equals Count, so they can go
			/// straight to the matcher.
			/// </summary>
			public byte[][] Items {
				get { return items; }
			}
			public int[] Sizes {
				get { return sizes; }
			}
			public int Count {
				get { return count; }
			}
			public void Clear() {
				this.items = new byte[0][];
				this.sizes = new int[0];
				this.count = 0;
				this.dicUserByIdx = new Dictionary<int, UserInfo>();
			}
		}

		SUPREMA.UFMatcher matcher;
		/// <summary>
		/// dicUsers holds one UserInfo per user ID. arrTemplates holds every user's templates
		/// together so Identify can search them in one call.
		/// </summary>
		Dictionary<string, UserInfo> dicUsers;
		TemplateArray arrTemplates;

		public Suprema_StoMatchDev() {
			matcher = new SUPREMA.UFMatcher();
			dicUsers = new Dictionary<string, UserInfo>();
			arrTemplates = new TemplateArray();
		}

		public void CreateUser(User _user, Fingerprints[] _fingers) {
			// A duplicate ID is refused before the UserInfo constructor appends that user's
			// templates to the shared array.
			if (dicUsers.ContainsKey(_user.ID)) throw new ArgumentException("A user with id " + _user.ID + " already exists.");
			dicUsers.Add(_user.ID, new UserInfo(_user, _fingers, arrTemplates));
		}
		public void CreateUsers(User[] _user, Fingerprints[][] _fingers) {
			for (int i = 0; i < _user.Length; i++) CreateUser(_user[i], _fingers[i]);
		}
		public bool DeleteUser(string _id) {
			return dicUsers.ContainsKey(_id);
		}
		/// <summary>
		/// Both collections are cleared together, because the positions kept in each UserInfo point
		/// into arrTemplates.
		/// </summary>
		public bool DeleteAllUsers() {
			dicUsers.Clear();
			arrTemplates.Clear();
			return true;
		}
		public User GetUser(string _id) {
			// An unknown ID returns default(User) instead of throwing.
			if (!dicUsers.ContainsKey(_id)) return default(User);
			else return dicUsers[_id].user;
		}
		public User[] GetUsers() {
			var users = new User[dicUsers.Count];
			int count = 0;
			foreach (var p in dicUsers) users[count++] = p.Value.user;
			return users;
		}
		public int GetUsersCount() {
			return dicUsers.Count;
		}
		public int GetUsersCapacity() {
			return -1;
		}

		public Schedule[] GetSchedules() {
			return null;
		}
		public void CreateSchedule(Schedule _schedule) {
		}
		public void DeleteSchedule(long _id) {
		}
		public void DeleteAllSchedules() {
		}
		public void SetUserSchedule(string _idUser, long _idSchedule) {
		}
		public long GetUserSchedule(string _idUser) {
			return 0;
		}

		public Fingerprints[] GetUserFingerprints(string _idUser) {
			// The Dictionary indexer throws KeyNotFoundException for an unknown ID.
			return dicUsers[_idUser].GetFingerprints(arrTemplates);
		}
		public int GetTemplatesCount() {
			return arrTemplates.Count;
		}
		public int GetTemplatesCapacity() {
			return -1;
		}

		/// <summary>
		/// Only this user's templates, gathered by their positions, go to the matcher, so a match
		/// can come from no other user. An unknown userId returns false before anything is decoded.
		/// </summary>
		public bool Verify(string userId, string verStrTemp) {

			//Query User info
			if (!dicUsers.ContainsKey(userId)) return false;
			var userInfo = dicUsers[userId];

			//Convert templates
			var arrTemps = new byte[userInfo.tempInfoList.Count][];
			var arrSizes = new int[userInfo.tempInfoList.Count];
			int counter = 0;
			foreach (var tempInfo in userInfo.tempInfoList) {
				arrTemps[counter] = arrTemplates[tempInfo.templatePosition];
				arrSizes[counter] = arrTemps[counter].Length;
				counter++;
			}

			//Convert the verified template
			var verTemplate = Convert.FromBase64String(verStrTemp);

			//Verify!
			int security = 0;  //Security Level
			int matchedIndex;
			var sts = matcher.Identify(verTemplate, verTemplate.Length, arrTemps, arrSizes, arrTemps.Length, security, out matchedIndex);

			return sts == SUPREMA.UFM_STATUS.OK;
		}
		/// <summary>
		/// Searches every stored template in one call. matchedIndex is a position in arrTemplates
		/// and is mapped back to its owner's ID; when the status is not OK the result is null.
		/// </summary>
		public string Identify(string verStrTemp) {
			string retID = null;

			//Convert the verified template
			var verTemplate = Convert.FromBase64String(verStrTemp);

			//Call Identify
			int security = 0;
			int matchedIndex;
			var sts = matcher.Identify(verTemplate, verTemplate.Length, arrTemplates.Items, arrTemplates.Sizes, arrTemplates.Count, security, out matchedIndex);
			if (sts == SUPREMA.UFM_STATUS.OK) retID = arrTemplates.GetUserInfo(matchedIndex).user.ID;

			return retID;
		}
	}


	/// <summary>
	/// Keeps users in the VT database and an in-memory copy of their SupremaUFS templates for
	/// matching. Writes made here pause the change notifier so they are not applied twice. Changes
	/// made elsewhere arrive through Update.
	/// </summary>
	internal class Suprema_StoMatchDev_VTDB : IStoreDevice, IMatcherUsingDevice, IDisposable, IVT_DBChangesObserver {
		/// <summary>
		/// Holds the mirrored templates in the order the matcher sees them. Both dictionaries are
		/// keyed by array reference, not by content, so two equal templates decoded separately are
		/// two entries.
		/// </summary>
		private class TemplateArray {
			List<byte[]> items;
			List<int> sizes;
			/// <summary>
			/// itemsArray and sizesArray cache the arrays handed to the matcher. Add and Remove
			/// reset them to null so the next read rebuilds them from the lists.
			/// </summary>
			byte[][] itemsArray;
			int[] sizesArray;
			Dictionary<byte[], string> dicUserIDByTemplate;
			Dictionary<string, List<byte[]>> dicTemplatesByUserID;

			public TemplateArray() {
				Clear();
			}
			public void Clear() {
				this.items = new List<byte[]>();
				this.sizes = new List<int>();
				this.itemsArray = null;
				this.sizesArray = null;
				this.dicUserIDByTemplate = new Dictionary<byte[], string>();
				this.dicTemplatesByUserID = new Dictionary<string, List<byte[]>>();
			}
			/// <summary>
			/// Returns false and changes nothing when this same array instance is already present.
			/// Otherwise it appends to items and sizes at the same index, which keeps the two lists
			/// aligned.
			/// </summary>
			public bool Add(byte[] temp, string userID) {
				try { dicUserIDByTemplate.Add(temp, userID); }
				catch (ArgumentException) { return false; }
				List<byte[]> lstTemp;
				if (dicTemplatesByUserID.TryGetValue(userID, out lstTemp)) lstTemp.Add(temp);
				else {
					lstTemp = new List<byte[]>();
					lstTemp.Add(temp);
					dicTemplatesByUserID.Add(userID, lstTemp);
				}
				items.Add(temp);
				sizes.Add(temp.Length);
				itemsArray = null;
				sizesArray = null;
				return true;
			}
			/// <summary>
			/// Removes each of the user's templates at the index found by reference, so later
			/// templates shift down. Any matcher index obtained before the removal no longer fits.
			/// An unknown user changes nothing.
			/// </summary>
			public void Remove(string userID) {
				List<byte[]> lstTemp;
				if (!dicTemplatesByUserID.TryGetValue(userID, out lstTemp)) return;
				foreach (var temp in lstTemp) {
					var idx = items.IndexOf(temp);
					if (idx < 0) continue;
					items.RemoveAt(idx);
					sizes.RemoveAt(idx);
					dicUserIDByTemplate.Remove(temp);
				}
				dicTemplatesByUserID.Remove(userID);
				itemsArray = null;
				sizesArray = null;
			}
			/// <summary>
			/// An out-of-range index gives null, 0 or a null ID instead of throwing, so an unusable
			/// matchedIndex yields no user.
			/// </summary>
			public byte[] this[int index] {
				get {
					if (index < 0 || index >= items.Count) return null;
					else return items[index];
				}
			}
			public int GetSize(int index) {
				if (index < 0 || index >= sizes.Count) return 0;
				else return sizes[index];
			}
			public string GetUserID(int index) {
				if (index < 0 || index >= items.Count) return null;
				else return dicUserIDByTemplate[items[index]];
			}
			public byte[][] Items {
				get {
					if (itemsArray == null) itemsArray = items.ToArray();
					return itemsArray;
				}
			}
			public int[] Sizes {
				get {
					if (sizesArray == null) sizesArray = sizes.ToArray();
					return sizesArray;
				}
			}
			public int Count { get { return items.Count; } }
		}

		VT_StoreDevice vtStore;
		TemplateArray arrTemplates;
		SUPREMA.UFMatcher matcher;
		bool disposed;
		VT_DBChangesNotifier dbChangesNotifier;

		/// <summary>
		/// The notifier is created and attached before Synchronize, because Synchronize goes
		/// through CreateUser, which calls Stop and Start on it.
		/// </summary>
		public Suprema_StoMatchDev_VTDB(SQLiteConnection conn) {
			vtStore = new VT_StoreDevice(conn, FingerprintFormat.SupremaUFS);
			arrTemplates = new TemplateArray();
			matcher = new SUPREMA.UFMatcher();
			dbChangesNotifier = new VT_DBChangesNotifier(conn);
			dbChangesNotifier.Attach(this);
			Synchronize();
		}
		~Suprema_StoMatchDev_VTDB() {
			Dispose();
		}
		/// <summary>
		/// Detaches from the notifier and disposes it. The flag makes any later call, including one
		/// from the finalizer, return at once.
		/// </summary>
		public void Dispose() {
			if (disposed) return;
			if (dbChangesNotifier != null) {
				dbChangesNotifier.Detach(this);
				dbChangesNotifier.Dispose();
			}
			disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Loads every user and their fingerprints from vtStore and passes each through CreateUser,
		/// which writes them to vtStore before adding their templates to memory.
		/// </summary>
		public void Synchronize() {
			foreach (var user in vtStore.GetUsers()) CreateUser(user, vtStore.GetUserFingerprints(user.ID));
		}
		public void CreateUser(User _user, Fingerprints[] _fingers) {
			// Pause notifications so this write does not come back through Update and add the
			// templates a second time. They resume even when the write throws.
			dbChangesNotifier.Stop();
			try { vtStore.CreateUser(_user, _fingers); }
			finally { dbChangesNotifier.Start(); }

			// Memory changes only after the database write returns; if the write throws,
			// arrTemplates is left as it was.
			AddTemplates(_user.ID, _fingers);
		}
		/// <summary>
		/// Fingers with null Templates are skipped. Each template is decoded from Base64 into a new
		/// array, so each becomes its own entry.
		/// </summary>
		private void AddTemplates(string userID, Fingerprints[] _fingers) {
			foreach (var f in _fingers) {
				if (f.Templates != null) {
					foreach (var t in f.Templates) arrTemplates.Add(Convert.FromBase64String(t), userID);
				}
			}
		}
		private void RemoveTemplates(string userID) {
			arrTemplates.Remove(userID);
		}
		public void CreateUsers(User[] _user, Fingerprints[][] _fingers) {
			for (int i = 0; i < _user.Length; i++) CreateUser(_user[i], _fingers[i]);
		}
		public bool DeleteUser(string _id) {
			dbChangesNotifier.Stop();
			bool res;
			try { res = vtStore.DeleteUser(_id); }
			finally { dbChangesNotifier.Start(); }

			// Memory is changed only when the store reports that the delete succeeded.
			if (!res) return false;
			RemoveTemplates(_id);
			return true;
		}
		public bool DeleteAllUsers() {
			dbChangesNotifier.Stop();
			try { vtStore.DeleteAllUsers(); }
			finally { dbChangesNotifier.Start(); }

			arrTemplates.Clear();
			return true;
		}
		/// <summary>
		/// Reads and schedule calls pass straight to vtStore. Only matching uses the in-memory
		/// copy.
		/// </summary>
		public User GetUser(string _id) {
			return vtStore.GetUser(_id);
		}
		public User[] GetUsers() {
			return vtStore.GetUsers();
		}
		public int GetUsersCount() {
			return vtStore.GetUsersCount();
		}
		public int GetUsersCapacity() {
			return vtStore.GetUsersCapacity();
		}

		public Schedule[] GetSchedules() {
			return vtStore.GetSchedules();
		}
		public void CreateSchedule(Schedule _schedule) {
			vtStore.CreateSchedule(_schedule);
		}
		public void DeleteSchedule(long _id) {
			vtStore.DeleteSchedule(_id);
		}
		public void DeleteAllSchedules() {
			vtStore.DeleteAllSchedules();
		}
		public void SetUserSchedule(string _idUser, long _idSchedule) {
			vtStore.SetUserSchedule(_idUser, _idSchedule);
		}
		public long GetUserSchedule(string _idUser) {
			return vtStore.GetUserSchedule(_idUser);
		}

		public Fingerprints[] GetUserFingerprints(string _idUser) {
			return vtStore.GetUserFingerprints(_idUser);
		}
		public int GetTemplatesCount() {
			return vtStore.GetTemplatesCount();
		}
		public int GetTemplatesCapacity() {
			return vtStore.GetTemplatesCapacity();
		}

		/// <summary>
		/// Searches all mirrored templates, not just those of userId, and succeeds only when the
		/// template the matcher returns belongs to userId. Example: if the matcher reports position
		/// 2 and GetUserID(2) equals userId, the result is true.
		/// </summary>
		public bool Verify(string userId, string verStrTemp) {

			//Convert the verified template
			var verTemplate = Convert.FromBase64String(verStrTemp);

			//Verify!
			int security = 0;  //Security Level
			int matchedIndex;
			var sts = matcher.Identify(verTemplate, verTemplate.Length, arrTemplates.Items, arrTemplates.Sizes, arrTemplates.Count, security, out matchedIndex);

			return sts == SUPREMA.UFM_STATUS.OK && arrTemplates.GetUserID(matchedIndex) == userId;
		}
		/// <summary>
		/// A null template returns null without calling the matcher. The index from IdentifyMT is
		/// mapped back to a user ID through GetUserID.
		/// </summary>
		public string Identify(string verStrTemp) {
			if (verStrTemp == null) return null;

			//Convert the verified template
			var verTemplate = Convert.FromBase64String(verStrTemp);

			//Call Identify
			int security = 0;
			int matchedIndex;
			var sts = matcher.IdentifyMT(verTemplate, verTemplate.Length, arrTemplates.Items, arrTemplates.Sizes, arrTemplates.Count, security, out matchedIndex);
			return sts == SUPREMA.UFM_STATUS.OK ? arrTemplates.GetUserID(matchedIndex) : null;
		}

		/// <summary>
		/// Only SupremaUFS changes affect memory. An insert adds only the changed finger.
		/// Update and delete reload all of the user's templates, because TemplateArray removes by
		/// user only. Other change types are ignored.
		/// </summary>
		void DesignPatterns.Observer.IObserver.Update() {
			var changeInfo = dbChangesNotifier.LastFPChange;
			// The format is compared with the enum's string name.
			if (changeInfo.Format != FingerprintFormat.SupremaUFS.ToString()) return;
			switch (changeInfo.ChangeType) {
				case "insert":
					var fp = vtStore.GetUserFingerprint(changeInfo.UserID, changeInfo.Finger);
					AddTemplates(changeInfo.UserID, new[] { fp });
					break;
				case "update":
				case "delete":
					RemoveTemplates(changeInfo.UserID);
					AddTemplates(changeInfo.UserID, vtStore.GetUserFingerprints(changeInfo.UserID));
					break;
			}
		}
	}
}
