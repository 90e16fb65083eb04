/*
 * Converts three Secret Server response shapes into SecretData with AutoMapper: bad-request error
 * bodies, secret models, and secret detail-state view models. Error codes from bad requests and
 * access states from detail-state models are turned into an AccessSecretError by two private
 * overloads that the maps call. Each map ends with ForAllOtherMembers(Ignore), so any SecretData
 * member a map does not name keeps its default value.
 */
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    /// <summary>
    /// Creates maps from secretServer format to SecretData format
    /// 
    /// Note: ErrorMessage and AccessSecretError are of most value during the case of a 400 error.
    /// </summary>
    internal class SecretDataProfile : Profile
    {
        /// <summary>
        /// For SecretModel, a null Items collection becomes an empty list rather than null, and
        /// file items are dropped. An item whose IsFile is null counts as not a file, so items with
        /// IsFile true, false and null give two properties.
        /// </summary>
        public SecretDataProfile()
        {
            //maps bad request results to secret data format
            CreateMap<BadRequestResponse, SecretData>()
                    .ForMember(m => m.AccessSecretError, (m) => m.MapFrom(src => ConvertToAccessSecretError(src.ErrorCode)))
                    .ForMember(m => m.ErrorMessage, (m) => m.MapFrom(src => src.Message))
                    .ForAllOtherMembers(m => m.Ignore());

            //maps SecretModel from secret server to SecretData previous to uplift
            CreateMap<SecretModel, SecretData>()
                    .ForMember(m => m.Properties, (m) => m.MapFrom(src => 
                        (src.Items==null) ? 
                                new List<RestSecretItem>() :
                                src.Items.Where(m => !(m.IsFile ?? false)).ToList()
                    ))
                    .ForMember(m => m.CheckOutIntervalMinutes, (m) => m.MapFrom(src => src.CheckOutIntervalMinutes))
                    .ForMember(m => m.IsActive, (m) => m.MapFrom(src => src.Active))
                    .ForMember(m => m.CheckOutMinutesRemaining, (m) => m.MapFrom(src => src.CheckOutMinutesRemaining))
                    .ForAllOtherMembers(m => m.Ignore());

            // The access error here comes from the secret's state together with its checkout flag,
            // not from an error code string.
            CreateMap<SecretDetailStateViewModel, SecretData>()
                    .ForMember(m => m.AccessSecretError, (m) => m.MapFrom(src => ConvertToAccessSecretError(src)))
                    .ForMember(m => m.CheckOutIntervalMinutes, (m) => m.MapFrom(src => src.CheckOutIntervalMinutes))
                    .ForMember(m => m.SecretName, (m) => m.MapFrom(src => src.SecretName))
                    .ForMember(m => m.CheckOutMinutesRemaining, (m) => m.MapFrom(src => src.CheckOutMinutesRemaining))
                    .ForMember(m => m.CheckedOutUserDisplayName, (m) => m.MapFrom(src => src.CheckedOutUserDisplayName))
                    .ForMember(m => m.IsActive, (m) => m.MapFrom(src => src.IsActive))
                    .ForMember(m => m.RemainingTimeWarningMinuteMarker, (m) => m.MapFrom(src => src.RemainingTimeWarningMinuteMarker))
                    .ForMember(m => m.ExtendCheckOutAvailable, (m) => m.MapFrom(src => src.availableActions.extendCheckOut))
                    .ForAllOtherMembers(m => m.Ignore());
        }

        /// <summary>
        /// Handles the detail-state model, and the string overload below handles bad-request codes.
        /// A missing state means AccessDenied here, while a missing code there means None.
        /// </summary>
        private AccessSecretError ConvertToAccessSecretError(SecretDetailStateViewModel source)
        {
            if (source.SecretState is null)
                return AccessSecretError.AccessDenied;

            // RequiresCheckout splits on IsCheckedOut: true gives SecretCheckedOut, while false or
            // null gives SecretCheckoutPending. Any state value not listed falls through to
            // AccessDenied.
            return source.SecretState.Value switch
            {
                SecretAccessRequired.None => AccessSecretError.None,
                SecretAccessRequired.RequiresCheckout => source.IsCheckedOut == true ? AccessSecretError.SecretCheckedOut : AccessSecretError.SecretCheckoutPending,
                SecretAccessRequired.RequiresApproval => AccessSecretError.SecretAccessApprovalDenied,
                SecretAccessRequired.RequiresComment => AccessSecretError.ValidateSecretAccessCommentRequired,
                SecretAccessRequired.RequiresDoubleLockPassword => AccessSecretError.SecretAccessDoubleLock,
                SecretAccessRequired.RequiresCheckoutAndComment => AccessSecretError.RequiresCheckoutAndComment,
                SecretAccessRequired.RequiresMfaChallenge => AccessSecretError.SecretAccessMfaRequired,
                SecretAccessRequired.DoubleLockNoAccess => AccessSecretError.DoubleLockNoAccess,
                _ => AccessSecretError.AccessDenied
            };
        }

        private AccessSecretError ConvertToAccessSecretError(string? code)
        {
            // With no error code, the map still copies the message but reports no access error.
            if (code is null)
                return AccessSecretError.None;

            // Matching is exact and case-sensitive, so a code that differs only in letter case
            // reaches the default branch.
            switch (code)
            {
                case "SecretCheckedOutAndUserHasNoExistingCheckout":
                    return AccessSecretError.SecretCheckedOut;
                case "SecretAccessApprovalNotApproved":
                    return AccessSecretError.SecretAccessApprovalDenied;
                case "ValidateSecretAccessCommentRequired":
                    return AccessSecretError.ValidateSecretAccessCommentRequired;
                case "ValidateSecretAccessDoubleLockRequired":
                    return AccessSecretError.SecretAccessDoubleLock;
                // The recurring approval code maps to a pending state, while the one-time approval
                // code below maps to a plain denial.
                case "SecretAccessApprovalRequiredFrequent":
                    return AccessSecretError.SecretAccessApprovalPending;
                case "SecretAccessApprovalRequiredOne":
                    return AccessSecretError.AccessDenied;
                // Any code not listed becomes UnknownErrorCode rather than None, so callers still
                // see that the request failed.
                default:
                    return AccessSecretError.UnknownErrorCode;
            }
        }
    }
}
