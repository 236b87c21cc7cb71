namespace EvreNia.ApplicationStartup.Common;
public class Program
{
}
