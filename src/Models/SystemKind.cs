/*
 * System categories with values 0–8; an unset value defaults to Server.
 */
namespace DravoZa.Models;

public enum SystemKind
{
 Server = 0,
 Database = 1,
 Website = 2,
 Api = 3,
 Service = 4,
 Storage = 5,
 Network = 6,
 Vendor = 7,
 Other = 8,
}
