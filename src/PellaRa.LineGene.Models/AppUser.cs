/*
 * Carries one user account row (id, name, password, state flags, user type, permission text and
 * time stamps held as strings) and serializes it through ISerializable. Every property is written
 * under its own name and read back by the protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One row of the AppUser table. UserType: 0 root, 1 administrator, 2 normal user.
    /// Permission is the number of the granted PermissionItems flags.
    /// </summary>
    [Serializable]
    public class AppUser : ISerializable
    {
        private const int schema = 1;

        public int Id { get; set; }

        public string UserName { get; set; }

        public string PassWord { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsRemembered { get; set; }

        public int UserType { get; set; }

        public string Permission { get; set; }

        public string LoginTime { get; set; }

        public string CreateTime { get; set; }

        public string UpdateTime { get; set; }

        public AppUser()
        {
        }

        /// <summary>
        /// MemberwiseClone gives a full copy here: every field is a value type or an immutable
        /// string, so changing the copy never changes the original.
        /// </summary>
        public AppUser DeepClone()
        {
            return (AppUser)this.MemberwiseClone();
        }

        #region Serialize
        /// <summary>
        /// Each Get call throws if its key is missing, so stored data must hold all ten property
        /// keys; the stored "schema" entry is not read.
        /// </summary>
        protected AppUser(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetInt32("Id");
            UserName = info.GetString("UserName");
            PassWord = info.GetString("PassWord");
            IsDisabled = info.GetBoolean("IsDisabled");
            IsRemembered = info.GetBoolean("IsRemembered");
            UserType = info.GetInt32("UserType");
            Permission = info.GetString("Permission");
            LoginTime = info.GetString("LoginTime");
            CreateTime = info.GetString("CreateTime");
            UpdateTime = info.GetString("UpdateTime");
        }

        /// <summary>
        /// Keys must stay in step with the constructor above; renaming one on either side makes
        /// stored users unreadable.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Id", Id);
            info.AddValue("UserName", UserName);
            info.AddValue("PassWord", PassWord);
            info.AddValue("IsDisabled", IsDisabled);
            info.AddValue("IsRemembered", IsRemembered);
            info.AddValue("UserType", UserType);
            info.AddValue("Permission", Permission);
            info.AddValue("LoginTime", LoginTime);
            info.AddValue("CreateTime", CreateTime);
            info.AddValue("UpdateTime", UpdateTime);
        }
        #endregion
    }
}
