/*
 * Maps a payment status to the CSS class string used for its status pill.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Helpers;

using ClaimsManagement.Shared.Features.Shared;

public static class PaymentStatusColourHelper
{
    /// <summary>
    /// Any status not matched explicitly, including an undefined enum value, falls back to the
    /// green styling used for Allocated.
    /// </summary>
    public static string GetPaymentStatusPillColour(PaymentStatus status) =>
        status switch
        {
            PaymentStatus.Allocated => "bg-green-10 border border-green-40",
            PaymentStatus.PartiallyAllocated => "bg-blue-10 border border-blue-40",
            PaymentStatus.Unallocated => "border border-steel-20",
            _ => "bg-green-10 border border-green-40"
        };
}
