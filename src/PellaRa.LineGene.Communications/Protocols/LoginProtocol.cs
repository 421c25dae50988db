using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Logs the program's user in on the instrument and exchanges the user lists.
    /// <para>Request: professional-version flag, plate code, login user name, user count, then
    /// per user: name, password, user type, permission number (4 bytes).</para>
    /// <para>Reply: login result (an UpperLoginResult code), then the instrument's users laid out
    /// the same way.</para>
    /// </summary>
    public class LoginProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.Login; } }

        public string LoginUserName { get; set; }

        /// <summary>
        /// The program's users; Permission must hold the permission number.
        /// </summary>
        public List<AppUser> allUsers { get; set; }

        /// <summary>
        /// 1 for the professional version, else 0.
        /// </summary>
        public int IsProfessionalVersion { get; set; }

        /// <summary>
        /// The plate code of the experiment (see PlateTypeCodes).
        /// </summary>
        public int PlateType { get; set; }

        public int LoginResult { get; private set; }

        /// <summary>
        /// The users the instrument knows; Permission holds the permission number.
        /// </summary>
        public List<AppUser> syncUserList { get; private set; }

        protected override void WriteRequest(BodyWriter body)
        {
            var users = allUsers ?? new List<AppUser>();
            body.Byte(IsProfessionalVersion)
                .Byte(PlateType)
                .String(LoginUserName)
                .Byte(users.Count);
            foreach (var user in users)
            {
                WriteUser(body, user);
            }
        }

        protected override void ReadReply(BodyReader reply)
        {
            LoginResult = reply.Byte();
            syncUserList = ReadUsers(reply);
        }

        /// <summary>
        /// Writes one user as this protocol carries it.
        /// </summary>
        public static void WriteUser(BodyWriter body, AppUser user)
        {
            int permission;
            int.TryParse(user.Permission, out permission);
            body.String(user.UserName)
                .String(user.PassWord)
                .Byte(Math.Max(0, Math.Min(byte.MaxValue, user.UserType)))
                .Int32(permission);
        }

        /// <summary>
        /// Reads a user count and the users as this protocol carries them.
        /// </summary>
        public static List<AppUser> ReadUsers(BodyReader body)
        {
            var users = new List<AppUser>();
            int count = body.Byte();
            for (int i = 0; i < count; i++)
            {
                users.Add(new AppUser
                {
                    UserName = body.String(),
                    PassWord = body.String(),
                    UserType = body.Byte(),
                    Permission = body.Int32().ToString(),
                });
            }
            return users;
        }
    }
}
