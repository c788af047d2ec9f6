using System.ComponentModel;
using System.Linq;
using System;

/* Implementation Specific to user profiles: name, access types and password*/
namespace BelveTor.Model.UserProfiles
{
	/// <summary>
	/// Represents User attributes in User Profile window
	/// </summary>
	public class User : INotifyPropertyChanged
	{
		/// <summary>
		/// Compared against incoming password bytes to decide whether Password starts empty or as
		/// DUMMY.
		/// </summary>
		private static readonly byte[] DEFAULT_MD5 = { 0x36, 0x32, 0x35, 0x44, 0x43, 0x33, 0x31, 0x31, 0x30, 0x42, 0x32, 0x34, 0x34, 0x42, 0x44, 0x33, 0x31, 0x37, 0x36, 0x42, 0x44, 0x41, 0x33, 0x39, 0x37, 0x38, 0x36, 0x44, 0x45, 0x34, 0x46, 0x42 };
		private string _name;
		private AccessType2 _accessType;
		private int _accessTypeId;

		/// <summary>
		/// Shared by all instances and never reset. Successive parameterless constructions give
		/// "default0", "default1", and so on. The name-and-access constructor also advances it.
		/// </summary>
		private static int defaultnumber = 0;
		public static string DUMMY = "DUMMY";

		public event PropertyChangedEventHandler PropertyChanged;

		// password hash data
		private string _password = string.Empty;

		/// <summary>
		/// Each instance gets its own array from this initializer. The parameterless and
		/// name-and-access constructors keep it as the stored password bytes.
		/// </summary>
		private byte[] _passwordBytes = { 54, 50, 53, 68, 67, 51, 49, 49, 48, 66, 50, 52, 52, 66, 68, 51, 49, 55, 54, 66, 68, 65, 51, 57, 55, 56, 54, 68, 69, 52, 70, 66 };

		// holds if the user is the default admin (for Remove from user list)
		private bool _isDefaultAdmin;

		public User()
		{
			_name = "default" + defaultnumber;
			_accessType = new AccessType2("Full");
			_accessTypeId = _accessType.Access.NumericID;
			defaultnumber++;
		}

		/// <summary>
		/// password may be at most 32 bytes; more throws IndexOutOfRangeException. Shorter input
		/// overwrites only the leading bytes of the initial array.
		/// </summary>
		public User(string name, byte[] password, AccessType2 accesstype, int accesstypeid, bool isDefaultAdmin = false)
		{
			_name = name;
			_isDefaultAdmin = isDefaultAdmin;

			for (int i = 0; i < password.Length; i++)
            {
				_passwordBytes[i] = password[i];
            }

			// assumption is that Guest (blank password) is not saved to file
			if (DEFAULT_MD5.SequenceEqual(password))
			{
				_password = string.Empty;
			}
			else
			{
				// Password then holds the DUMMY marker rather than real text, so setting it to
				// "DUMMY" is treated as no change.
				_password = DUMMY;
			}

			_accessType = accesstype;
			_accessTypeId = accesstypeid;
		}

		public User(string name, AccessType2 accesstype)
		{
			_name = name;
			_accessType = accesstype;
			_accessTypeId = accesstype.Access.NumericID;
			defaultnumber++;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					FirePropertyChanged("Name");

					// The extra "CurrentUserNameChanged" notification is raised only for the user
					// flagged as current.
					if(IsCurrentUser)
					{
						FirePropertyChanged("CurrentUserNameChanged");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the password
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				// null and empty both store string.Empty and hash it. A null set when the password
				// is already empty still rehashes, because null differs from "".
				if (_password != value)
				{
					if (value == null)
					{
						_password = string.Empty;
					}
					else
					{
						_password = value;
					}

					// Replaces the array rather than writing into it. Later SetPasswordBytes calls
					// copy into this new array's length.
					_passwordBytes = UserProfile.CalculateMd5HashHex(_password);
					FirePropertyChanged("Password");
				}
			}
		}

		public byte[] PasswordBytes
        {
			get
            {
				return _passwordBytes;
            }
        }

		/// <summary>
		/// Gets or sets the type of the access.
		/// </summary>
		/// <value>
		/// The type of the access.
		/// </value>
		public AccessType2 AccessType
		{
			get { return _accessType; }
			set
			{
				// Assigning null is silently ignored, and re-assigning the same instance raises no
				// event. _accessTypeId always follows Access.NumericID.
				if (!ReferenceEquals(_accessType, value))
				{
					if (value != null)
					{
						_accessType = value;
						if (_accessTypeId != _accessType.Access.NumericID)
						{
							_accessTypeId = _accessType.Access.NumericID;
						}

						FirePropertyChanged("AccessType");
					}
				}
			}
		}

		public int AccessTypeId
		{
			get { return _accessTypeId; }
		}

		public bool IsFullUser
		{
			get
			{
				// ID 1 also covers AccessType2 built from unrecognised text.
				return AccessType.Access.NumericID == 1;
			}
		}

		public bool IsDefaultAdminUser
		{
			get
			{
				return _isDefaultAdmin;
			}
		}

        public bool IsCurrentUser
        {
            get;
            set;
        }

		public override bool Equals(object obj)
		{
			if (obj is User)
			{
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(obj, this))
                {
                    return true;
                }
                else
                {
                    // Names match case-insensitively. GetHashCode uses the same comparer, so users
                    // equal here hash alike in sets and dictionaries.
                    return System.String.Equals(((User)obj).Name, this.Name, StringComparison.OrdinalIgnoreCase);
                }
            }
			return false;
		}

		public override int GetHashCode()
		{
			return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
		}

		/// <summary>
		/// Validates the password.
		/// </summary>
		/// <param name="password">The password.</param>
		/// <returns></returns>
		public bool ValidatePassword(string password)
		{
			byte[] tmp = UserProfile.CalculateMd5HashHex(password);
			return _passwordBytes.SequenceEqual(tmp);
		}

		/// <summary>
		/// Changes the password.
		/// </summary>
		/// <param name="newpassword">The newpassword.</param>
		/// <returns></returns>
		public bool ChangePassword(string newpassword)
		{
			Password = newpassword; // this should already call the MD5Hash
			return true;
		}

		/// <summary>
		/// source must hold at least as many bytes as the current _passwordBytes, or indexing
		/// throws.
		/// </summary>
		public void SetPasswordBytes(byte[] source)
        {
			for (int i = 0; i < _passwordBytes.Length; i++)
            {
				_passwordBytes[i] = source[i];
            }
        }

		protected void FirePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler eventHandler = PropertyChanged;

			if (eventHandler != null)
			{
				eventHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
