/*
 * Environment categories; Unknown is 5, so an unset value defaults to Production.
 */
namespace DravoZa.Models;

public enum EnvironmentKind
{
 Production = 0,
 Staging = 1,
 Test = 2,
 Development = 3,
 DisasterRecovery = 4,
 Unknown = 5,
}
