/*
 * Checks, before the database is used, that the Portal database schema matches the major version
 * this code expects. Only the major part is compared, so minor version differences pass.
 */
using Valvabex.Portal.Repository;

namespace Valvabex.Portal
{
    public class SchemaChecker
    {

        public const int ExpectedPortalMajorVersion = 2;

        private readonly SchemaChangeRepository m_repository;

        public SchemaChecker(SchemaChangeRepository repo)
        {
            m_repository = repo;
        }


        public void VerifySchemaCompatibility()
        {
            var current = m_repository.GetPortalVersion();
            if (ExpectedPortalMajorVersion != current.Major)
            {
                // The exception carries both versions as properties, so callers can report the
                // mismatch without parsing the message.
                throw new SchemaException($"Incompatible Portal database: current version: {current}, excpected major version: {ExpectedPortalMajorVersion}")
                {
                    ExpectedMajorVersion = ExpectedPortalMajorVersion,
                    CurrentVersion = current
                };
            }
        }
    }
}
