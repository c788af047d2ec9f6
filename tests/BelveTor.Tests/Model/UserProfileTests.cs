using System;
using System.Linq;
using System.Text;
using BelveTor.Model.Dictionary;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Passwords are kept as salted MD5 hex, checked and changed through the user; the master
    /// login has its own name and hash; the profile blob written back carries a CRC over the whole
    /// block that a changed byte no longer matches. UserProfile.FromStream itself goes through
    /// Application.Current.Dispatcher (WPF) before its CRC check, so it is not run here; the CRC
    /// condition it refuses a blob on is checked against the project's own CRC.
    /// </summary>
    public class UserProfileTests
    {
        [Fact]
        public void PasswordIsHashedCheckedAndChanged()
        {
            var user = new User("Operator", new AccessType2("Low"));

            Assert.True(user.ChangePassword("s3cret"));

            byte[] hash = UserProfile.CalculateMd5HashHex("s3cret");
            Assert.Equal(32, hash.Length);
            Assert.Matches("^[0-9A-F]{32}$", Encoding.ASCII.GetString(hash));
            Assert.Equal(hash, user.PasswordBytes);
            Assert.True(user.ValidatePassword("s3cret"));
            Assert.False(user.ValidatePassword("S3cret"));

            user.ChangePassword("other");
            Assert.False(user.ValidatePassword("s3cret"));
            Assert.True(user.ValidatePassword("other"));
            Assert.Equal(4, user.AccessTypeId);
        }

        [Fact]
        public void MasterLoginIsKnownByNameAndHashedByItsOwnRule()
        {
            Assert.True(UserProfile.IsMasterLoging("device_master_user"));
            Assert.False(UserProfile.IsMasterLoging("Admin"));

            // Each character moved up by 10, then the same bytes reversed, the rest filled with 10.
            byte[] expected = Encoding.ASCII.GetBytes("kllk").Concat(Enumerable.Repeat((byte)10, 28)).ToArray();
            Assert.Equal(expected, UserProfile.CalculateMasterHash("ab"));
        }

        [Fact]
        public void WrittenBlobCarriesACrcThatAChangedByteNoLongerMatches()
        {
            var value = new ByteArrayValue(false, new ByteArrayObject(AccessType.READ_WRITE, "Sensor.Admin.UserProfiles.Data", 7, 0), 0, 0, null);
            var profile = new UserProfile();
            profile.UpdateUserProfile(value);
            var admin = new User("Admin", new AccessType2("Full"));
            admin.ChangePassword("pw");
            profile.Users.Add(admin);

            Assert.True(profile.SaveUserProfile());

            byte[] blob = value.PendingValue.ToArray();
            Assert.Equal((int)UserProfile.HeaderType.Profile, BitConverter.ToInt32(blob, 0));
            // The user entry holds the name and the hash of the password.
            Assert.Contains(Encoding.ASCII.GetString(UserProfile.CalculateMd5HashHex("pw")), Encoding.ASCII.GetString(blob));

            // FromStream's check: the CRC of the block with its CRC field zeroed equals the stored one.
            int stored = BitConverter.ToInt32(blob, 8);
            Array.Clear(blob, 8, 4);
            Assert.Equal(stored, ProjectCrc(blob));

            int nameAt = Encoding.ASCII.GetString(blob).IndexOf("Admin", StringComparison.Ordinal);
            blob[nameAt] = (byte)'a';
            Assert.NotEqual(stored, ProjectCrc(blob));
        }

        /// <summary>The CRC class is internal to the model; it is reached by reflection.</summary>
        private static int ProjectCrc(byte[] block)
        {
            Type crcType = typeof(UserProfile).Assembly.GetType("BelveTor.Model.UserProfiles.CRC", true);
            object crc = Activator.CreateInstance(crcType, true);
            crcType.GetMethod("Update", new[] { typeof(byte[]), typeof(uint) }).Invoke(crc, new object[] { block, (uint)block.Length });
            return (ushort)crcType.GetMethod("GetValue").Invoke(crc, null);
        }
    }
}
