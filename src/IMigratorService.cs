/// <summary>
/// Protects secrets, such as server passwords, that the migration writes into the new database.
/// </summary>
public interface IMigratorService
{
    string Protect(string plainText);

    string Unprotect(string value);

    string TryUnprotect(string value);
}
