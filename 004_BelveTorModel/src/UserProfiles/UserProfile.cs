/*
 * Holds a device's user-profile block, made of user class names, per-function access states and
 * users with 32-byte password hashes. It parses the block from a binary stream, serializes it
 * back, and pushes the bytes to the server through a ByteArrayValue.
 * UpdateUserProfile(DeviceDictionary) fills the group, function and access-type tables that
 * parsing looks entries up in. UpdateUserProfile(ByteArrayValue) supplies the value that ToStream,
 * ClearValuePending and CancelChanges use. Collections are changed through the WPF dispatcher, and
 * change handlers are detached while loading so that refilling them does not count as an edit;
 * later edits set IsUserDataDirty until SaveUserProfile sends the data.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using BelveTor.Model.Values;
using BelveTor.Model.Dictionary;
using BelveTor.Model.ErrorHandling;

#endregion

namespace BelveTor.Model.UserProfiles
{
    public class UserProfile : INotifyPropertyChanged
    {

        #region Constants

        private static readonly int RESERVEDBYTES_16 = 16;
        /// <summary>
        /// Length of the reserved block after each section header and each entry. ToStream also
        /// uses it as the byte offset of the checksum field, which follows the 4-byte tag and the
        /// 4-byte version.
        /// </summary>
        private static readonly int RESERVEDBYTES_8 = 8;
        private static readonly String DEFAULT_USER_NAME = "New User";
        /// <summary>
        /// SetCurrentUser maps this name, compared case-insensitively, to the first user in the
        /// list.
        /// </summary>
        public static readonly String MASTER_USER_NAME = "Device_Master_User";

        #endregion


        #region Protected Types

        /// <summary>
        /// Each section begins with one of these values as an Int32; FromStream returns false when
        /// a section's first Int32 is not the expected tag.
        /// </summary>
        public enum HeaderType
        {
            Profile = 0x55504900, // (Profile)
            Name = 0x434E4C00, //     (Names)
            Function = 0x46454C00, // (Functions)
            User = 0x55454C00 //      (Users)
        };

        #endregion


        #region Public Functions

        public UserProfile()
        {
        }

        /// <summary>
        /// Reads the profile info header at the stream's current position, then each section whose
        /// offset is below length, replacing the matching collection. Returns false on a wrong
        /// section tag and throws when the checksum does not match; either way the collections
        /// already read stay replaced.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader, int length)
        {
            // Data about to be replaced from the stream counts as clean; the setter raises its
            // notification only on an actual change.
            if (IsUserDataDirty)
            {
                IsUserDataDirty = false;
            }

            // Section offsets in the header are relative to this position, so the block can start
            // anywhere in the stream.
            long startPosition = binaryReader.BaseStream.Position;
            if (binaryReader.ReadInt32() != (int)HeaderType.Profile)
            {
                return false;
            }
            _UserProfileInfoVersion = binaryReader.ReadInt32();
            _UserProfileInfoCrc = binaryReader.ReadInt32();
            _UserClassNameOffset = binaryReader.ReadInt32();
            _FuntionOffset = binaryReader.ReadInt32();
            _UserOffset = binaryReader.ReadInt32();

            #region User Class Names

            // An offset at or past length marks the section as absent, and it is skipped; with
            // length 200 and an offset of 240 the names stay as they were.
            if (_UserClassNameOffset < length)
            {
                binaryReader.BaseStream.Position = _UserClassNameOffset + startPosition;
                if (binaryReader.ReadInt32() != (int)HeaderType.Name)
                {
                    return false;
                }
                _UserClassNameHeaderVersion = binaryReader.ReadInt32();
                int count = binaryReader.ReadInt32();
                _UserClassNameHeaderSize = binaryReader.ReadInt32();
                _UserClassNameHeaderEntrySize = binaryReader.ReadInt32();
                binaryReader.ReadBytes(RESERVEDBYTES_8);

                // Without this, clearing and refilling the names would run UpdateAccessTypes and
                // set the dirty flag once per entry; AttachHanlder adds the handlers again only
                // after the checksum passes.
                DetachHandler();

                // The collections are observable and updated on the UI thread; Invoke blocks until
                // the action has run, so entries keep the order they are read in.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    _UserClassNames.Clear();
                }));

                for (int i = 0; i < count; ++i)
                {
                    // Name
                    byte[] nameBuf = new byte[_UserClassNameHeaderEntrySize];
                    nameBuf = binaryReader.ReadBytes(_UserClassNameHeaderEntrySize);
                    // Each name fills exactly _UserClassNameHeaderEntrySize bytes, and the NUL
                    // padding is trimmed from both ends.
                    string entryName = Encoding.ASCII.GetString(nameBuf).Trim(new char[] { '\0' });

                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            _UserClassNames.Add(entryName);
                        }));
                }
                // Once the names are loaded, the access types are renamed to match them and users
                // without an access type get one.
                UpdateAccessTypes();
            }

            #endregion

            #region Functions

            if (_FuntionOffset < length)
            {
                binaryReader.BaseStream.Position = _FuntionOffset + startPosition;
                if (binaryReader.ReadInt32() != (int)HeaderType.Function)
                {
                    return false;
                }
                _FunctionHeaderVersion = binaryReader.ReadInt32();
                int count = binaryReader.ReadInt32();
                _FunctionHeaderSize = binaryReader.ReadInt32();
                _FunctionHeaderEntrySize = binaryReader.ReadInt32();
                binaryReader.ReadBytes(RESERVEDBYTES_8);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    _profiles.Clear();
                }));

                for (int i = 0; i < count; ++i)
                {
                    // The entry's start is kept so the reader can jump exactly one header-declared
                    // entry size ahead, whatever the loop itself consumed. Entries written by
                    // ToStream are 36 bytes: 7 Int32 values and 8 reserved bytes.
                    long current = binaryReader.BaseStream.Position;
                    // Function ID
                    int functionID = binaryReader.ReadInt32();
                    #region Function Text
                    // Null when _Functions has no entry with this ID, for example before
                    // UpdateUserProfile(DeviceDictionary) has filled it.
                    EnumerationEntry function = GetEntryById(_Functions, functionID);
                    #endregion
                    // Access Group
                    int fullAccess = binaryReader.ReadInt32();
                    int highAccess = binaryReader.ReadInt32();
                    int mediumAccess = binaryReader.ReadInt32();
                    int lowAccess = binaryReader.ReadInt32();
                    int monitorAccess = binaryReader.ReadInt32();
                    int groupId = binaryReader.ReadInt32();
                    #region GroupText
                    EnumerationEntry group = GetEntryById(_Groups, groupId);
                    #endregion
                    // The raw Int32 states are cast to USER_CLASS_STATE without a range check.
                    Profile profile = new Profile(function, functionID, (USER_CLASS_STATE)fullAccess, (USER_CLASS_STATE)highAccess, (USER_CLASS_STATE)mediumAccess, (USER_CLASS_STATE)lowAccess, (USER_CLASS_STATE)monitorAccess, group, groupId);
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            _profiles.Add(profile);
                        }));
                    binaryReader.BaseStream.Position = current + _FunctionHeaderEntrySize;
                }
            }

            #endregion

            #region Users

            // ReadBytes replaces this array for every user, so each User receives its own 32-byte
            // hash.
            byte[] passwordBufAsBytes = new byte[32];

            if (_UserOffset < length)
            {
                binaryReader.BaseStream.Position = _UserOffset + startPosition;
                if (binaryReader.ReadInt32() != (int)HeaderType.User)
                {
                    return false;
                }
                _UserHeaderVersion = binaryReader.ReadInt32();
                int count = binaryReader.ReadInt32();
                _UserHeaderSize = binaryReader.ReadInt32();
                _UserHeaderEntrySize = binaryReader.ReadInt32();
                binaryReader.ReadBytes(RESERVEDBYTES_8);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    _users.Clear();
                }));

                for (int i = 0; i < count; ++i)
                {
                    long current = binaryReader.BaseStream.Position;
                    // Name
                    byte[] nameBuf = new byte[32];
                    nameBuf = binaryReader.ReadBytes(32);
                    string userName = Encoding.ASCII.GetString(nameBuf).Trim(new char[] { '\0' });
                    // Password Hash
                    passwordBufAsBytes = binaryReader.ReadBytes(32);
                    // Access Group
                    int accessGroup = binaryReader.ReadInt32();
                    // Skip the reserved bytes
                    binaryReader.ReadUInt64();
                    // The last argument is true for the first user in the stream only.
                    // GetAccessType2ById returns null when no access type has the stored ID, and
                    // UpdateAccessTypes retries such users later.
                    User u = new User(userName, passwordBufAsBytes, GetAccessType2ById(accessGroup), accessGroup, i == 0);

                    #region Current User
                    // The session keeps its existing _currentUser object: the freshly read user
                    // with the same name is only flagged as current, and the stored hash is copied
                    // across when it differs.
                    if (_currentUser != null && string.Equals(userName, _currentUser.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        u.IsCurrentUser = true;
                        if (!_currentUser.PasswordBytes.SequenceEqual(u.PasswordBytes))
                        {
                            _currentUser.SetPasswordBytes(u.PasswordBytes);
                        }
                    }
                    #endregion
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            _users.Add(u);
                        }));
                    binaryReader.BaseStream.Position = current + _UserHeaderEntrySize;
                }
            }
            #endregion

            // Measured from the block start to the end of the last section read; the checksum
            // covers exactly these bytes.
            int totalLength = (int)(binaryReader.BaseStream.Position - startPosition);
            binaryReader.BaseStream.Position = startPosition;
            byte[] profileBuf = binaryReader.ReadBytes(totalLength);
            // Bytes 8 to 11 are the checksum field, after the tag at 0 to 3 and the version at 4
            // to 7. ToStream computed its CRC while that field held zero, so it is zeroed here
            // before recomputing.
            profileBuf[8] = 0x00;
            profileBuf[9] = 0x00;
            profileBuf[10] = 0x00;
            profileBuf[11] = 0x00;
            CRC crc = new CRC();
            crc.Update(profileBuf, (uint)totalLength);
            ushort checkSum = crc.GetValue();
            // The CRC is 16 bits and is stored in a 32-bit field; a mismatch throws instead of
            // returning false.
            if (_UserProfileInfoCrc != checkSum)
                throw new Exception("UserProfile mismatch checksum");

            AttachHanlder();

            // Raised with a name that is no property of this class, as a signal that loading has
            // finished.
            FirePropertyChanged("UserProfileLoaded");

            return true;
        }

        /// <summary>
        /// Builds the block in memory in the order info header, names, functions, users, patches in
        /// the checksum, then hands the bytes to _UserProfileValue and pushes them. It returns true
        /// whenever no exception escapes.
        /// </summary>
        public Boolean ToStream()
        {
            bool status = false;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(ms))
                {

                    // Zero for a new MemoryStream, so the checksum lands at absolute byte 8.
                    long startPos = binaryWriter.BaseStream.Position;
                    int checkSumPlaceholder = 0;

                    #region Profile Info Section
                    binaryWriter.Write((int)HeaderType.Profile);

                    // This is the Version of the User Profile Section
                    binaryWriter.Write(_UserProfileInfoVersion);

                    // Checksum is written as zero here and filled in once the whole block has been written
                    binaryWriter.Write(checkSumPlaceholder);

                    // Offsets for other sections
                    binaryWriter.Write(_UserClassNameOffset);
                    // The three offsets are written back exactly as FromStream read them; nothing
                    // here derives them from the sizes written below.
                    binaryWriter.Write(_FuntionOffset);
                    binaryWriter.Write(_UserOffset);


                    // Reserved bytes
                    byte[] reservedBytes = new byte[RESERVEDBYTES_16];
                    // Closes the 40-byte info header: six Int32 fields of 24 bytes plus 16
                    // reserved bytes.
                    binaryWriter.Write(reservedBytes);
                    #endregion

                    #region User Class Names

                    // Header
                    binaryWriter.Write((int)HeaderType.Name);
                    binaryWriter.Write(_UserClassNameHeaderVersion);
                    // The count comes from the live collection, so added and removed names are
                    // reflected.
                    binaryWriter.Write(_UserClassNames.Count);
                    binaryWriter.Write(_UserClassNameHeaderSize);
                    binaryWriter.Write(_UserClassNameHeaderEntrySize);
                    reservedBytes = new byte[RESERVEDBYTES_8];
                    binaryWriter.Write(reservedBytes);
                    // Body
                    foreach (String str in _UserClassNames)
                    {
                        // WriteString pads or cuts every name to a 32-byte slot.
                        WriteString(binaryWriter, str);
                    }
                    #endregion

                    #region Function
                    // Header
                    binaryWriter.Write((int)HeaderType.Function);
                    binaryWriter.Write(_FunctionHeaderVersion);
                    binaryWriter.Write(_profiles.Count);
                    binaryWriter.Write(_FunctionHeaderSize);
                    binaryWriter.Write(_FunctionHeaderEntrySize);
                    reservedBytes = new byte[RESERVEDBYTES_8];
                    binaryWriter.Write(reservedBytes);
                    
                    // Body
                    foreach (Profile profile in _profiles)
                    {
                        // Each entry is 7 Int32 values plus 8 reserved bytes, in the order
                        // FromStream reads them; Function and Group must be set, or NumericID
                        // throws.
                        binaryWriter.Write(profile.Function.NumericID);
                        binaryWriter.Write((int)profile.FullState);
                        binaryWriter.Write((int)profile.HighState);
                        binaryWriter.Write((int)profile.MediumState);
                        binaryWriter.Write((int)profile.LowState);
                        binaryWriter.Write((int)profile.MonitorState);
                        binaryWriter.Write(profile.Group.NumericID);
                        reservedBytes = new byte[RESERVEDBYTES_8];
                        binaryWriter.Write(reservedBytes);
                    }
                    #endregion

                    #region User
                    // Header
                    binaryWriter.Write((int)HeaderType.User);
                    binaryWriter.Write(_UserHeaderVersion);
                    binaryWriter.Write(_users.Count);
                    binaryWriter.Write(_UserHeaderSize);
                    binaryWriter.Write(_UserHeaderEntrySize);
                    reservedBytes = new byte[RESERVEDBYTES_8];
                    binaryWriter.Write(reservedBytes);

                    foreach (User user in _users)
                    {
                        // Each user entry is a 32-byte name slot, a 32-byte hash, the Int32 access
                        // type ID and 8 reserved bytes, 76 bytes in all.
                        WriteString(binaryWriter, user.Name);

                        // If password has not been changed, preserve existing password; otherwise, save new password
                        if (user.Password == User.DUMMY)
                            binaryWriter.Write(user.PasswordBytes);
                        else
                            binaryWriter.Write(CalculateMd5HashHex(user.Password));

                        binaryWriter.Write(user.AccessTypeId);
                        reservedBytes = new byte[RESERVEDBYTES_8];
                        binaryWriter.Write(reservedBytes);
                    }
                    #endregion

                    int totalLength = (int)(binaryWriter.BaseStream.Position - startPos);
                    // A second reader over the same stream reads back the bytes just written, with
                    // the checksum field still zero, matching what FromStream hashes after zeroing
                    // it.
                    BinaryReader br = new BinaryReader(ms);
                    br.BaseStream.Position = startPos;
                    byte[] profileBuffer = br.ReadBytes(totalLength);
                    CRC crc = new CRC();
                    crc.Update(profileBuffer, (uint)totalLength);
                    var checkSum = crc.GetValue();
                    // Offset 8 is right after the tag and version; the 16-bit CRC widened to int
                    // fills all four bytes of the field.
                    binaryWriter.BaseStream.Position = startPos + RESERVEDBYTES_8;
                    binaryWriter.Write((int)checkSum);
                }

                // If no error, set value
                status = true;

                if (status)
                {
                    // Stays false until _UserProfileValue_ClientRequestCompleted reports the
                    // server's answer.
                    _IsSendRequestCompleted = false;
                    FirePropertyChanged("IsSendRequestCompleted");
                    // MemoryStream.ToArray still returns the contents after the BinaryWriter has
                    // closed the stream.
                    _UserProfileValue.PendingValue = new List<byte>(ms.ToArray());
                    _UserProfileValue.PushValueToServer();
                }
            }
            return status;
        }

        #endregion


        #region Public Properties

        ObservableCollection<User> _users = new ObservableCollection<User>();
        public ObservableCollection<User> Users
        {
            get { return _users; }
        }


        ObservableCollection<Profile> _profiles = new ObservableCollection<Profile>();
        public ObservableCollection<Profile> Profiles
        {
            get { return _profiles; }
        }

        public List<EnumerationEntry> Groups
        {
            get { return _Groups; }
        }

        /// <summary>
        /// Built from the dictionary's UserProfileUserClass set and matched to _UserClassNames by
        /// position in UpdateAccessTypes.
        /// </summary>
        ObservableCollection<AccessType2> _UserAccessTypes2 = new ObservableCollection<AccessType2>();

        ObservableCollection<String> _UserClassNames = new ObservableCollection<String>();
        public ObservableCollection<String> UserClassNames
        {
            get { return _UserClassNames; }
        }

        public User CurrentUser
        {
            get { return _currentUser; }
        }

        public ProfileOption ProfileOption
        {
            get { return _ProfileOption; }
        }

        public ObservableCollection<AccessType2> UserAccessTypes
        {
            get { return _UserAccessTypes2; }
        }

        public bool IsUserDataDirty
        {
            get { return _isUserDataDirty; }
            set
            {
                if (_isUserDataDirty != value)
                {
                    _isUserDataDirty = value;
                    FirePropertyChanged("IsUserDataDirty");
                }
            }
        }

        private void ClearDirty()
        {
            IsUserDataDirty = false;
        }
        
        public bool HasValidationErrors { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set through UpdateUserProfile(ByteArrayValue); ToStream, ClearValuePending and
        /// CancelChanges dereference it, so that call must come first.
        /// </summary>
        private ByteArrayValue _UserProfileValue;
        private bool _IsSendRequestCompleted;
        private bool _isUserDataDirty;
        #endregion

        #region Private Properties


        private User _currentUser;
        private DeviceDictionary _dictionary;
        /// <summary>
        /// Both lookup lists are filled by CreateProfile and searched by numeric ID while parsing
        /// and by text ID in CreateCategory.
        /// </summary>
        private List<EnumerationEntry> _Groups = new List<EnumerationEntry>();
        private List<EnumerationEntry> _Functions = new List<EnumerationEntry>();
        private ProfileOption _ProfileOption;
        #endregion

        #region Private Fields

        /// <summary>
        /// These header values are kept from the last FromStream and written back unchanged by
        /// ToStream.
        /// </summary>
        private int _UserProfileInfoVersion;
        private int _UserProfileInfoCrc;
        private int _UserClassNameOffset;
        private int _FuntionOffset;
        private int _UserOffset;

        private int _UserClassNameHeaderVersion;
        private int _UserClassNameHeaderSize;
        private int _UserClassNameHeaderEntrySize;

        private int _FunctionHeaderVersion;
        private int _FunctionHeaderSize;
        private int _FunctionHeaderEntrySize;

        private int _UserHeaderVersion;
        private int _UserHeaderSize;
        private int _UserHeaderEntrySize;

        /// <summary>
        /// Cleared while UpdateAccessTypes assigns access types, so the resulting User property
        /// changes do not set the dirty flag.
        /// </summary>
        private bool _isAnnounceChange = true;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateUserProfile(ByteArrayValue datvalue)
        {
            _UserProfileValue = datvalue;
            _UserProfileValue.ClientRequestCompleted += _UserProfileValue_ClientRequestCompleted;
        }

        /// <summary>
        /// Order matters: access types must exist before UpdateAccessTypes renames them, and
        /// CreateProfile relinks loaded profiles to the freshly filled group and function lists.
        /// </summary>
        public void UpdateUserProfile(DeviceDictionary dictionary)
        {
            _dictionary = dictionary;
            CreateUserAccessTypes();
            UpdateAccessTypes();
            CreateProfile();
        }

        /// <summary>
        /// The ToStream result is not checked, and the dirty flag is cleared before the server
        /// answers; the outcome arrives later through IsSendRequestCompleted.
        /// </summary>
        public bool SaveUserProfile()
        {
            ToStream();
            IsUserDataDirty = false;
            return true;
        }

        /// <summary>
        /// Capped at 30 users. The new user gets the first access type, which throws if none exist.
        /// Its PropertyChanged is hooked here because the collection handler only marks the data
        /// dirty.
        /// </summary>
        public bool AddUser()
        {
            if (_users.Count < 30)
            {
                _users.Add(new User(GetDefaultUserName(), _UserAccessTypes2[0]));
                _users[_users.Count - 1].PropertyChanged += User_PropertyChanged;
                return true;
            }
            return false;
        }

        public bool CanAddUser()
        {
            if (_users == null)
            {
                return false;
            }
            if (_users.Count >= 30)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty name or the master name selects the first user, so "device_master_user" logs in
        /// as _users[0]. Other names match case-insensitively; the first match becomes current and
        /// picks the active option set.
        /// </summary>
        public bool SetCurrentUser(string name)
        {
            //Check for null
            if (_users == null || _users.Count == 0)
            {
                return false;
            }
            bool rtn = false;

            // An empty name or the master user name logs in as user 0.
            if (name == string.Empty || IsMasterLoging(name))
            {
                name = _users[0].Name;
            }

            foreach (User user in _users)
            {
                if (string.Equals(user.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    _currentUser = user;
                    // Needs the user's AccessType to be set, since SetActiveProfileOption reads
                    // its numeric ID.
                    SetActiveProfileOption();
                    user.IsCurrentUser = true;
                    rtn = true;
                    break;
                }
            }
            return rtn;
        }

        /// <summary>
        /// With a single user the left operand is false, so Remove is never called and the last
        /// user stays.
        /// </summary>
        public bool RemoveUser(User user)
        {
            // You can't remove all users, there has to be at least 1 remaining
            return _users.Count > 1 && _users.Remove(user);
        }

        /// <summary>
        /// Removes by position with only a bounds check.
        /// </summary>
        public bool RemoveUser(int index)
        {
            if (Users == null || index < 0 || index >= _users.Count)
            {
                return false;
            }
            _users.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Reads the feature's state from whichever level SetActiveProfileOption selected, Full
        /// until a user is set.
        /// </summary>
        public bool IsEnabled(String feature)
        {
            return Profile.IsChecked(ProfileOption.ActiveOption[feature]);
        }

        public void ClearValuePending()
        {
            _UserProfileValue.truePending = false;
        }

        /// <summary>
        /// Discards local edits by reparsing the last value the server confirmed. Empty data
        /// reaches FromStream, whose first ReadInt32 throws EndOfStreamException.
        /// </summary>
        public bool CancelChanges()
        {
            IsResetRequested = false;
            byte[] data = _UserProfileValue.ActualValue.ToArray();
            if (data == null || data.Length == 0)
                Debugger.Break();
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    return FromStream(reader, data.Length);
                }
            }
        }

        public bool IsResetRequested { get; set; }

        /// <summary>
        /// Detaches the change handlers and drops every PropertyChanged subscriber so this object
        /// no longer raises or receives notifications.
        /// </summary>
        public void Cleanup()
        {
            DetachHandler();
            PropertyChanged = null;
            _currentUser = null;
        }

        /// <summary>
        /// Hashes a fixed prefix plus the input with MD5 and returns the 16-byte digest as 32 ASCII
        /// bytes of uppercase hex, which fills the 32-byte hash slot. For example, a digest byte
        /// 0x0F becomes "0F", stored as 0x30 0x46.
        /// </summary>
        public static byte[] CalculateMd5HashHex(string input)
        {
            byte[] result = new byte[32];
            // Prepend the fixed phrase before hashing
            using (MD5 md5 = MD5.Create())
            {
                const string equipMsgLit = "HASH_SALT_PLACEHOLDER";
                var data = System.Text.Encoding.ASCII.GetBytes(equipMsgLit + input);
                // Compute the hash
                var hash = md5.ComputeHash(data);
                // Encode the hash as hex
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; ++i)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                // Get a byte version, listed from 0 - 9, A - F as individual characters
                string asciiHash = sb.ToString();
                result = System.Text.Encoding.ASCII.GetBytes(asciiHash);
            }
            return result;
        }

        /// <summary>
        /// Shifts each character up by 10, then fills the 32-byte result with those bytes, then the
        /// same bytes reversed, then bytes of 10. For "ab": "kl" gives 107,108,108,107 followed by
        /// 28 bytes of 10. Characters from 'v' upward pass 127 and encode as '?', and input longer
        /// than 16 characters throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] CalculateMasterHash(string input)
        {
            byte[] result = new byte[32];
            StringBuilder sb = new StringBuilder();

            // Increment all char values by 10
            foreach (char c in input)
            {
                sb.Append((char)(c + 10));
            }
            string endGame = sb.ToString();

            for (int j = endGame.Length; j < 0; j--)
            {
                sb.Append(endGame[j - 1]);
            }
            endGame = sb.ToString();
            byte[] asciiEndGame = Encoding.ASCII.GetBytes(endGame);

            // First pass: copy the bytes
            int equalT = 0;
            for (; equalT < asciiEndGame.Length; equalT++)
            {
                result[equalT] = asciiEndGame[equalT];
            }
            // Second pass: append the bytes in reverse order
            for (int endTime = asciiEndGame.Length; endTime > 0; endTime--)
            {
                result[equalT++] = asciiEndGame[endTime - 1];
            }
            // Last pass: fill up the rest of the array with value 10
            while (equalT < result.Length)
            {
                result[equalT++] = (byte)10;
            }
            return result;
        }

        public static bool IsMasterLoging(string input)
        {
            return UserProfile.MASTER_USER_NAME.Equals(input, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Copying the delegate to a local first keeps a subscriber that unsubscribes between the
        /// null check and the call from causing a NullReferenceException.
        /// </summary>
        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Registers a runtime error for any rejected, timed-out or failed write. In every case it
        /// marks the send as completed so listeners stop waiting.
        /// </summary>
        private void _UserProfileValue_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            if (e.DataValueState == DataValueState.WRITE_REJECTED_BY_CLIENT ||
                e.DataValueState == DataValueState.WRITE_REJECTED_BY_SERVER ||
                e.DataValueState == DataValueState.WRITE_REJECTED_TIMEOUT ||
                e.DataValueState == DataValueState.EXECUTE_ERROR ||
                e.DataValueState == DataValueState.COMMAND_FAILED)
            {
                RuntimeError.Register(ErrorLocationType.USER_PROFILE, ErrorCodeType.E_USER_PROFILE_GENERIC_NAK, "Unable to apply new User Profile settings");
            }
            _IsSendRequestCompleted = true;
            FirePropertyChanged("IsSendRequestCompleted");
        }

        /// <summary>
        /// Appends the dictionary's groups and functions, relinks existing profiles to those
        /// entries, and copies each profile's five states into ProfileOption under its function
        /// text ID. The active set then defaults to Full.
        /// </summary>
        private void CreateProfile()
        {
            foreach (EnumerationEntry item in _dictionary.GetEnumerationSet("UserProfileGroupId"))
            {
                _Groups.Add(item);
            }

            foreach (EnumerationEntry item in _dictionary.GetEnumerationSet("UserProfileFunctionId"))
            {
                _Functions.Add(item);
            }

            _ProfileOption = new ProfileOption(_dictionary.GetEnumerationSet("UserProfileFunctionId").TextValues);


            foreach (Profile profile in _profiles)
            {
                profile.Function = GetEntryById(_Functions, profile.FunctionId);
                profile.Group = GetEntryById(_Groups, profile.GroupId);
                _ProfileOption.FullOption[profile.Function.TextID] = profile.FullState;
                _ProfileOption.HighOption[profile.Function.TextID] = profile.HighState;
                _ProfileOption.MediumOption[profile.Function.TextID] = profile.MediumState;
                _ProfileOption.LowOption[profile.Function.TextID] = profile.LowState;
                _ProfileOption.MonitorOption[profile.Function.TextID] = profile.MonitorState;
            }

            _ProfileOption.ActiveOption = this.ProfileOption.FullOption;

        }

        /// <summary>
        /// Builds one profile per object under each node of the function listing, every level set
        /// to AvailableChecked. The node gives the group and the object gives the function.
        /// </summary>
        private void CreateCategory()
        {
            foreach (Node node in _dictionary.RootNode.Find("Sensor.Admin.UserProfiles.ProfileFunctionListing").SubNodes)
            {
                if (node.NodeType != NodeType.Node)
                {
                    continue;
                }
                var group = GetEntryByName(_Groups, node.ShortTextID);
                foreach (DictionaryObject obj in node.Objects)
                {
                    Profile profile = new Profile(GetEntryByName(_Functions, obj.ShortTextID),
                            obj.NumericID, USER_CLASS_STATE.AvailableChecked,
                            USER_CLASS_STATE.AvailableChecked,
                            USER_CLASS_STATE.AvailableChecked,
                            USER_CLASS_STATE.AvailableChecked,
                            USER_CLASS_STATE.AvailableChecked,
                            group, node.NumericID);
                    _profiles.Add(profile);
                }
            }
        }

        /// <summary>
        /// Rebuilds the access types on the dispatcher; each starts out named after its enumeration
        /// entry's TextID.
        /// </summary>
        private void CreateUserAccessTypes()
        {
            EnumerationSet es = _dictionary.GetEnumerationSet("UserProfileUserClass");

            Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    _UserAccessTypes2.Clear();
                }));

            foreach (EnumerationEntry entry in es)
            {
                AccessType2 at = new AccessType2(entry, entry.TextID);

                Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        _UserAccessTypes2.Add(at);
                    }));
            }

        }
        /// <summary>
        /// When the access-type count equals the class-name count, each access type at position i
        /// takes the name at position i. With names ["Admin","Op"], a first type named otherwise is
        /// renamed "Admin", together with its Access.TextID. Users still lacking an access type
        /// then get one by ID without being counted as edits.
        /// </summary>
        private void UpdateAccessTypes()
        {
            if (_UserAccessTypes2 != null && _UserAccessTypes2.Count == _UserClassNames.Count)
            {
                int i = 0;
                foreach (String userClassName in _UserClassNames)
                {
                    if (_UserAccessTypes2[i].Name != userClassName)
                    {
                        // Invoke runs the lambda before returning, so the captured i still holds
                        // this iteration's value when it is read.
                        Application.Current.Dispatcher.Invoke((Func<String>)(() =>
                            {
                                return _UserAccessTypes2[i].Name = userClassName;
                            }));
                        Application.Current.Dispatcher.Invoke((Func<String>)(() =>
                            {
                                return _UserAccessTypes2[i].Access.TextID = userClassName;
                            }));
                    }
                    i++;
                }
            }
            foreach (User user in _users)
            {
                if (user.AccessType == null)
                {
                    _isAnnounceChange = false;
                    user.AccessType = GetAccessType2ById(user.AccessTypeId);
                }
            }
            _isAnnounceChange = true;
        }

        private EnumerationEntry GetEntryByName(List<EnumerationEntry> lists, string name)
        {
            foreach (EnumerationEntry entry in lists)
            {
                if (entry.TextID == name)
                {
                    return entry;
                }
            }
            return null;
        }

        private EnumerationEntry GetEntryById(List<EnumerationEntry> lists, int id)
        {
            foreach (EnumerationEntry entry in lists)
            {
                if (entry.NumericID == id)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no access type has this numeric ID.
        /// </summary>
        private AccessType2 GetAccessType2ById(int id)
        {
            if (_UserAccessTypes2 != null)
            {
                foreach (AccessType2 at in _UserAccessTypes2)
                {
                    if (at.Access.NumericID == id)
                    {
                        return at;
                    }
                }
            }
            return null;
        }

        private void SetActiveProfileOption()
        {
            if (_currentUser == null)
            {
                return;
            }
            // IDs 1 to 5 select the Full, High, Medium, Low and Monitor levels in turn; any other
            // ID falls back to Monitor.
            switch (_currentUser.AccessType.Access.NumericID)
            {
                case 1:
                    _ProfileOption.ActiveOption = this.ProfileOption.FullOption;
                    break;
                case 2:
                    _ProfileOption.ActiveOption = this.ProfileOption.HighOption;
                    break;
                case 3:
                    _ProfileOption.ActiveOption = this.ProfileOption.MediumOption;
                    break;
                case 4:
                    _ProfileOption.ActiveOption = this.ProfileOption.LowOption;
                    break;
                case 5:
                    _ProfileOption.ActiveOption = this.ProfileOption.MonitorOption;
                    break;
                default:
                    // custom defined
                    _ProfileOption.ActiveOption = this.ProfileOption.MonitorOption;
                    break;
            }
        }

        /// <summary>
        /// Encodes as ASCII, with non-ASCII characters becoming '?'. The bytes are resized to 32,
        /// padding with zeros or cutting, and the last byte forced to 0, so at most 31 characters
        /// survive; "New User3" becomes 9 bytes plus 23 zeros.
        /// </summary>
        private void WriteString(BinaryWriter binaryWriter, String s)
        {
            Byte[] temp;
            temp = Encoding.ASCII.GetBytes(s);
            Array.Resize(ref temp, 32);
            temp[31] = 0;
            binaryWriter.Write(temp);
        }

        /// <summary>
        /// Returns one past the highest numbered default name. With "New User" and "New User1" the
        /// numeric ordering ends at 1, giving "New User2"; with only "New User" the empty suffix
        /// gives "New User1". A suffix too large for Int32 makes int.Parse throw OverflowException.
        /// </summary>
        private string GetDefaultUserName()
        {
            // Name client side as 'New User' + number
            const string pattern = @"^New User[0-9]*$";

            IEnumerable<string> names = _users.Where(u => Regex.IsMatch(u.Name, pattern)).OrderBy(u => u.Name).Select(u => u.Name);
            if (names.Count() == 0)
            {
                return DEFAULT_USER_NAME;
            }
            string version = names.ElementAt(names.Count() - 1);
            version = version.Substring(DEFAULT_USER_NAME.Length);
            if (version == string.Empty)
            {
                version = DEFAULT_USER_NAME + 1;
            }
            else
            {
                // The string sort above places "New User10" before "New User2", so the highest
                // number is found by sorting again on the parsed suffix.
                var ordered = names.OrderBy(name => string.IsNullOrEmpty(name.Substring(DEFAULT_USER_NAME.Length)) ? 0 : int.Parse(name.Substring(DEFAULT_USER_NAME.Length)));
                version = ordered.ElementAt(ordered.Count() - 1).Substring(DEFAULT_USER_NAME.Length);
                version = DEFAULT_USER_NAME + (Convert.ToInt32(version) + 1);
            }
            return version;
        }

        /// <summary>
        /// The profiles collection shares Users_CollectionChanged, which only sets the dirty flag.
        /// </summary>
        private void AttachHanlder()
        {
            _UserClassNames.CollectionChanged += UserClassNames_CollectionChanged;
            _profiles.CollectionChanged += Users_CollectionChanged;
            foreach (var profile in _profiles)
            {
                profile.PropertyChanged += Profile_PropertyChanged;
            }
            _users.CollectionChanged += Users_CollectionChanged;
            foreach (User user in _users)
            {
                user.PropertyChanged += User_PropertyChanged;
            }
        }

        /// <summary>
        /// Removing a handler that is not attached leaves the event unchanged, so this is harmless
        /// before the first attach.
        /// </summary>
        private void DetachHandler()
        {
            _UserClassNames.CollectionChanged -= UserClassNames_CollectionChanged;
            _profiles.CollectionChanged -= Users_CollectionChanged;
            foreach (var profile in _profiles)
            {
                profile.PropertyChanged -= Profile_PropertyChanged;
            }
            _users.CollectionChanged -= Users_CollectionChanged;
            foreach (User user in _users)
            {
                user.PropertyChanged -= User_PropertyChanged;
            }

        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isAnnounceChange)
            {
                IsUserDataDirty = true;
            }

            // FromStream keeps _currentUser as a separate object from the list entry, so a rename
            // of the current user's entry is copied across to keep the session's name in step.
            if (e.PropertyName == "CurrentUserNameChanged")
            {
                _currentUser.Name = ((User)sender).Name;
            }
        }

        /// <summary>
        /// Renaming or adding a class name renames the matching access type as well.
        /// </summary>
        private void UserClassNames_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateAccessTypes();
            IsUserDataDirty = true;
        }

        private void Users_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsUserDataDirty = true;
        }

        private void Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsUserDataDirty = true;
        }

        #endregion

    }
}
