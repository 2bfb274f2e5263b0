/*
 * User entity in the Users table; Password holds a PasswordHasher hash, and a null TenantId marks
 * a host user.
 */
using System;
using Abp.Domain.Entities;

namespace Mirero.Saas.Authorization.Users
{
    public class User : Entity<long>
    {
        public int? TenantId { get; set; }
        public string UserName { get; set; }
        public string UserChName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Returns a GUID in "N" format: 32 hex digits, no hyphens.
        /// </summary>
        public static string CreateRandomPassword()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
