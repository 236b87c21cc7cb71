/*
 * Empty SignalR hub; the startup builder maps it at "applicationStartupHub".
 */
using Microsoft.AspNetCore.SignalR;

namespace EvreNia.ApplicationStartup.Common;

public class ApplicationStartupHub : Hub
{
}
