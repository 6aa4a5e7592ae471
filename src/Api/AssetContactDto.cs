/*
 * Immutable record tying an asset id to a contact id with a free-text role, compared by value.
 */
namespace DravoZa.Api;

public sealed record AssetContactDto(int AssetId, int ContactId, string Role);
