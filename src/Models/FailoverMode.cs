/*
 * Failover categories; Unknown is 3, so an unset value defaults to ActiveActive.
 */
namespace DravoZa.Models;

public enum FailoverMode
{
 ActiveActive = 0,
 ActivePassive = 1,
 Manual = 2,
 Unknown = 3,
}
