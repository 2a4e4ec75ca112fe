using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Elvilia.Data;

namespace Elvilia.Extensions {
    [ExcludeFromCodeCoverage]
    public static class SerializationExtensions {
        /// <summary>
        /// Serialize to database.
        ///             This serializes the entire object (or list) onto the database as a JSON encoded UTF8 string.
        /// </summary>
        /// <param name="obj">the object to be serialized. It must be serializable by Newtonsoft.Json</param>
        /// <param name="databasekey">The name the object should be stored under in the database.</param>
        public static Task SerializeToDatabase<T>(this T obj, string databasekey) where T : class {
            // The message text is passed as the parameter name of the ArgumentNullException.
            databasekey.ThrowArgumentNullIfNull("databasekey cannot be null");
            return SQLite.Instance.Set(databasekey, JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Serialize to database.
        /// This serializes the entire object (or list) onto the database as a JSON encoded, encrypted UTF8 string (with the provided binary salt).
        /// </summary>
        /// <param name="obj">the object to be serialized. It must be serializable by Newtonsoft.Json</param>
        /// <param name="databasekey">The name the object should be stored under in the database.</param>
        /// <param name="salt">The binary salt to be used to encrypt the data before saving.</param>
        public static Task SerializeToDatabase<T>(this T obj, string databasekey, byte[] salt) where T : class {
            databasekey.ThrowArgumentNullIfNull("databasekey cannot be null");
            salt.ThrowArgumentNullIfNull("salt cannot be null");
            var result = JsonConvert.SerializeObject(obj);

            //encrypt result
            byte[] bytes;
            bytes = Encoding.UTF8.GetBytes(result);
            // CurrentUser scope means only the same Windows user can decrypt; the salt acts as
            // extra entropy and must match on read.
            bytes = ProtectedData.Protect(bytes, salt, DataProtectionScope.CurrentUser);

            return SQLite.Instance.Set(databasekey, bytes);
        }

        /// <summary>
        /// Populate object from database.
        /// 
        /// It loads serialized object data from the database. 
        /// Assuming the data is JSON encoded and UTF8 encoded. 
        /// Also assuming no salt was used (otherwise it would be decrypted).
        /// </summary>      
        /// <param name="obj">the object to be populated.</param>
        /// <param name="databasekey">The name the serialized object is stored under in the database.</param>
        public static bool PopulateFromDatabase<T>(this T obj, string databasekey) where T : class {
            databasekey.ThrowArgumentNullIfNull("databasekey cannot be null");
            // Blocks the caller until the read finishes, since Result waits on the task.
            var result = SQLite.Instance.Get(databasekey).Result;

            if (result == null) {
                return false;
            }
            var decodedString = Encoding.UTF8.GetString(result);
            // Copies the stored fields onto the existing instance instead of creating a new one.
            JsonConvert.PopulateObject(decodedString, obj);

            return true;
        }

        /// <summary>
        /// Get an object from database.
        /// 
        /// It loads serialized object data from the database. 
        /// Assuming the data is JSON encoded and UTF8 encoded. 
        /// The data is decrypted with the provided salt.
        /// 
        /// Shortcuts calling T x = new T();x.loadFromDatabase();return x;
        /// </summary>     
        /// <param name="obj">the object to be populated.</param>
        /// <param name="databasekey">The name the serialized object is stored under in the database.</param>
        /// <param name="salt">The binary salt to be used to decrypt the data after loading.</param>
        public static T GetFromDatabase<T>(this T obj, string databasekey, byte[] salt) where T : class {
            databasekey.ThrowArgumentNullIfNull("databasekey cannot be null");
            salt.ThrowArgumentNullIfNull("salt cannot be null");
            // Blocks on the read; a missing key returns null instead of throwing.
            var result = SQLite.Instance.Get(databasekey).Result;

            if (result == null) {
                return default(T);
            }

            // Throws a CryptographicException if the salt differs or another user wrote the data.
            result = ProtectedData.Unprotect(result, salt, DataProtectionScope.CurrentUser);
            var decodedString = Encoding.UTF8.GetString(result);

            return JsonConvert.DeserializeObject<T>(decodedString);
        }

        /// <summary>
        /// Deserialize an object from the database.
        /// 
        /// It loads serialized object data from the database. 
        /// Assuming the data is JSON encoded and UTF8 encoded. 
        /// Also assuming no salt was used (otherwise it would be decrypted).
        /// 
        /// Shortcuts calling T x = new T();x.loadFromDatabase();return x;
        /// </summary>
        /// <param name="obj">the object to be populated.</param>
        /// <param name="databasekey">The name the serialized object is stored under in the database.</param>
        public static T GetFromDatabase<T>(this T obj, string databasekey) where T : class {
            // The obj argument is not read; it only fixes T for the call.
            databasekey.ThrowArgumentNullIfNull("databasekey cannot be null");
            var result = SQLite.Instance.Get(databasekey).Result;

            if (result == null) {
                return default(T);
            }
            var decodedString = Encoding.UTF8.GetString(result);

            return JsonConvert.DeserializeObject<T>(decodedString);
        }


    }
}
