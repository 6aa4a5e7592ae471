/*
 * Import outcome categories; an unset value defaults to Create, not Error.
 */
namespace DravoZa.Services;

public enum ImportAction
{
 Create = 0,
 Update = 1,
 Duplicate = 2,
 Error = 3,
}
