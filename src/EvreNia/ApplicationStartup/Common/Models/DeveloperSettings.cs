/*
 * Produces developer-only settings: Create returns a bound instance only when the host runs in the
 * Development environment and a "DeveloperSettings" configuration section exists; in every other
 * case it returns null, so callers must handle null as "no developer settings".
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace EvreNia.ApplicationStartup.Common.Models
{
    public class DeveloperSettings
    {
        /// <summary>
        /// Private, so instances come only from Create. Binding still works because the instance is
        /// constructed inside the class.
        /// </summary>
        private DeveloperSettings()
        {          
        }

        public bool RequiresADAuthentication { get; set; }

        public static DeveloperSettings? Create(IConfiguration configuration, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                var section = configuration.GetSection("DeveloperSettings");
                if (section.Exists())
                {
                    DeveloperSettings developerSettings = new();
                    section.Bind(developerSettings);
                    return developerSettings;
                }
            }      
            return null;
        }
    }
}
