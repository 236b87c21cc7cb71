using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace EvreNia.ApplicationStartup.Common.Models
{
    public class DeveloperSettings
    {
        private DeveloperSettings()
        {          
        }

        public bool RequiresADAuthentication { get; set; }

        public static DeveloperSettings? Create(IConfiguration configuration, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                var section1 = configuration.GetSection("DeveloperSettings");
                if (section1.Exists())
                {
                    DeveloperSettings developerSettings = new();
                    section1.Bind(developerSettings);
                    return developerSettings;
                }
            }      
            return null;
        }
    }
}
