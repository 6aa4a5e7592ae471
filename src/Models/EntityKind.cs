/*
 * Entity categories with explicit values 0–10, so reordering members keeps their numbers.
 */
namespace DravoZa.Models;

public enum EntityKind
{
 Asset = 0,
 Application = 1,
 Software = 2,
 Certificate = 3,
 Team = 4,
 Contact = 5,
 Location = 6,
 Documentation = 7,
 Port = 8,
 Service = 9,
 BusinessService = 10,
}
