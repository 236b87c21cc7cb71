/*
 * View model for an initialization page, holding a title, form action, description and an optional
 * list of users, each with a type, name, login flag and login error message.
 */
using System;
using System.Collections.Generic;

namespace EvreNia.ApplicationStartup.Common.Models
{
    public class SqlInitViewData
    {
        public string? Title { get; set; }
        public string? Action { get; set; }
        public string? Description { get; set; } 

        public List<SqlInitViewDataUser>? Users { get; set; }
    }

    public class SqlInitViewDataUser
    {
        public string? UserType { get; set; } 
        public string? UserName { get; set; }
        public bool CanLogin { get; set; }
        public string? LoginErrorMessage { get; set; }
    }
}
