namespace ClaimsManagement.Client.Features.Layout.TenantSelection
{
    public interface ITenantService
    {
        /// <summary>
        /// Asynchronously returns the Id associated with an external identifier.
        /// </summary>
        Task<Guid> GetTenantId(string tenantIdentifier);
    }
}
