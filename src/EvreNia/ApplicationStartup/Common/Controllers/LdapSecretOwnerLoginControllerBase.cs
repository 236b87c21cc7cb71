/*
 * Adds an LDAP service to the secret owner login controller and forwards every other dependency
 * unchanged to the base constructor.
 */
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.ApplicationStartup.Common.Services.Models;
using EvreNia.Core.ApplicationService.Auth;
using EvreNia.Ldap.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	public class LdapSecretOwnerLoginControllerBase : SecretOwnerLoginControllerBase
	{
		/// <summary>
		/// Set once from the constructor argument; the base types never read it.
		/// </summary>
		protected ILdapService? _ldapService;
		/// <summary>
		/// Lifetime and environment are forwarded even though the base constructor keeps neither of
		/// them.
		/// </summary>
		public LdapSecretOwnerLoginControllerBase(IConfiguration configuration, IHostApplicationLifetime lifetime, IHostEnvironment environment, ILdapService ldapService, IAuthService authService, IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService) : base(configuration, lifetime, environment, authService, passwordService, resourceService, httpContextAccessor, generatorService)
		{
			_ldapService = ldapService;
		}
	}
}
