/*
 * Tells an ERP download of one claim apart from an ERP download of a listing.
 */
namespace ClaimsManagement.Shared.Features.Shared;

public enum DownloadType
{
    SingleClaimErpDownload,
    ListingErpDownload
}
