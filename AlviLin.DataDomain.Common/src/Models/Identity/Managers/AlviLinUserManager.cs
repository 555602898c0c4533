/*
 * User manager typed to AlviLinUser. It adds no behaviour, so every call runs UserManager's own
 * logic against the injected store, validators, hasher and normalizer.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;

namespace AlviLin.DataDomain.Common.Models.Identity.Managers
{
    public class AlviLinUserManager : UserManager<AlviLinUser>
    {
        /// <summary>
        /// The constructor only forwards each dependency unchanged to the base class, which lets
        /// dependency injection build this type.
        /// </summary>
        public AlviLinUserManager(IUserStore<AlviLinUser> store, IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<AlviLinUser> passwordHasher, IEnumerable<IUserValidator<AlviLinUser>> userValidators, IEnumerable<IPasswordValidator<AlviLinUser>> passwordValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserManager<AlviLinUser>> logger) : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
        }
    }
}
