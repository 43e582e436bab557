using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using BriveRa.Data.Repository;
using BriveRa.Exceptions;
using BriveRa.Models.Orm;
using Ralvaza.Open311.Models.Georeport;

namespace BriveRa.Managers
{
	/// <summary>
	/// Manageur de la classe GeoreportRequest.
	/// </summary>
	[SuppressMessage("ReSharper", "StyleCop.SA1649")]
    public static class GeoreportRequestManager
    {
		/// <summary>
		/// Organiser une liste de requêtes par rapport à leur date de modification.
		/// Le résultat est divisé en groupe :
		///  - FewMinutesAgo (Quelques minutes)
		///  - Today (Aujourd'hui)
		///  - Yesterday (Hier)
		///  - Older (Plus ancien)
		/// </summary>
		/// <exception cref="ArgumentNullException">allRequests doit contenir des requêtes.</exception>
		/// <param name="allRequests">Liste de tous les requêtes à organiser.</param>
		/// <param name="fewMinutesAgoRequests">Liste de requêtes modifiées récemment.</param>
		/// <param name="todayRequests">Liste de requêtes modifiées aujourd'hui.</param>
		/// <param name="yesterdayRequests">Liste de requêtes modifiées hier.</param>
		/// <param name="olderRequests">Liste de requêtes modifiées la veille.</param>
		public static void GroupByModificationDate(
			IList<GeoreportRequest> allRequests,
			out List<GeoreportRequest> fewMinutesAgoRequests,
			out List<GeoreportRequest> todayRequests,
			out List<GeoreportRequest> yesterdayRequests,
			out List<GeoreportRequest> olderRequests)
		{
			// Null is rejected, but an empty list is accepted and yields four empty lists.
			if (allRequests == null)
			{
				throw new ArgumentNullException(nameof(allRequests));
			}

			fewMinutesAgoRequests = new List<GeoreportRequest>();
			todayRequests = new List<GeoreportRequest>();
			yesterdayRequests = new List<GeoreportRequest>();
			olderRequests = new List<GeoreportRequest>();

			// All three thresholds use local time, which matches the ToLocalTime conversion
			// applied when server data is read. For example, at 09:05 the threshold is 08:55, so a
			// request updated at 08:50 falls into today and not into the recent group.
			var minutesThreshold = DateTime.Now.AddMinutes(-10);
			var today = DateTime.Today;
			// Yesterday starts at midnight of the previous day. Anything updated at or before that
			// midnight goes to the older group.
			var yesterday = DateTime.Today.AddDays(-1);

			// Regrouper les requêtes en se basant sur leur date de modification.
			foreach (var request in allRequests)
			{
				var updatedDatetime = request.UpdatedDatetime;
				// The branches are tested in order, so each request lands in exactly one list. The
				// strict comparisons put a time exactly equal to a threshold into the next, older
				// group. A request updated after now is also placed in the recent group.
				if (updatedDatetime > minutesThreshold)
				{
					fewMinutesAgoRequests.Add(request);
				}
				else if (updatedDatetime > today)
				{
					todayRequests.Add(request);
				}
				else if (updatedDatetime > yesterday)
				{
					yesterdayRequests.Add(request);
				}
				else
				{
					olderRequests.Add(request);
				}
			}

			// The comparison swaps a and b, which sorts in descending order so the newest request
			// comes first. List.Sort is not stable, so requests with equal dates may come out in
			// any order.
			Comparison<GeoreportRequest> comparison = (a, b) => DateTime.Compare(b.UpdatedDatetime, a.UpdatedDatetime);
			// Tri de chacune des listes avec la date du plus récent au plus ancien.
			fewMinutesAgoRequests.Sort(comparison);
			todayRequests.Sort(comparison);
			yesterdayRequests.Sort(comparison);
			olderRequests.Sort(comparison);
		}

        /// <summary>
        /// Synchronise les requêtes locales avec les requêtes distantes.
        /// </summary>
        /// <param name="repository">Repository à utiliser.</param>
        /// <param name="accountId">Optionnel : Identifiant d'un utilisateur actuellement authentifié.</param>
        /// <returns>Requêtes modifiées.</returns>
        public static async Task<List<GeoreportRequest>> SynchronizeLocalsWithRemotes(RequestRepository repository, string accountId = null)
        {
            var mergedRequests = new List<GeoreportRequest>();

            // The ConfigureAwait(false) means the code after this point may continue off the UI
            // thread.
            var localRequests = await repository.FindAll().ConfigureAwait(false);
            // Requests are grouped by tenant so that each remote call goes only to that tenant's
            // server.
            var localGroups = from r in localRequests
                group r by r.Tenant;
            foreach (var group in localGroups)
            {
                var tenant = group.Key;
                // Only pending requests are sent to the server. Closed requests are kept exactly
                // as they are stored locally.
                var localPendingRequestsIds = (from r in @group
                    where r.Status == GeoreportRequestStatusDTO.Pending
                    select r.ServiceRequestId)
                    .ToList();
                var remotes = await GeoreportManagerFactory.GetTenantGeoreportManager(tenant).GetRequestsAsync(localPendingRequestsIds, accountId).ConfigureAwait(false);
                // This query is lazy and only runs at the ToList call below. If a pending local
                // request has no matching remote request, a GeoreportRequestNotFoundException is
                // thrown. That aborts the whole synchronisation before anything is saved.
                var pendingMergedRequests = from r in @group
                                            where r.Status == GeoreportRequestStatusDTO.Pending
                                            join remote in remotes
                        on r.ServiceRequestId equals remote.ServiceRequestId into remoteList
                    select remoteList.Any()
                        ? MergeLocalWithRemote(r, remoteList.First())
                        : throw new GeoreportRequestNotFoundException(r.ServiceRequestId);
                // Closed requests are added before the merged pending ones. The returned list
                // therefore goes by tenant, with closed requests first, and not by date.
                mergedRequests.AddRange(from r in @group
                                        where r.Status == GeoreportRequestStatusDTO.Closed
                                        select r);
                mergedRequests.AddRange(pendingMergedRequests.ToList());
            }

            // Update runs only after every tenant has succeeded, so a failure in any tenant leaves
            // the local store unchanged.
            await repository.Update(mergedRequests);
            return mergedRequests;
        }

        /// <summary>
        /// Synchronise une requête locale avec celle distante.
        /// </summary>
        /// <param name="repository">Repository à utiliser.</param>
        /// <param name="requestId">Identifiant de la requête à synchroniser.</param>
        /// <returns>Requête synchronisée.</returns>
        public static async Task<GeoreportRequest> SynchronizeLocalWithRemote(RequestRepository repository, string requestId)
        {
            // If no local request has this identifier, local.Tenant will fail, depending on what
            // FindBy returns.
            var local = await repository.FindBy((r) => r.ServiceRequestId == requestId);
            var remote = await GeoreportManagerFactory.GetTenantGeoreportManager(local.Tenant).GetRequestAsync(requestId);

            var updated = MergeLocalWithRemote(local, remote);

            await repository.Update(updated).ConfigureAwait(false);

            return updated;
        }

        /// <summary>
        /// Effectue une fusion entre une requête locale et distante.
        /// Cette fusion écrase les champs de la requête locale avec ceux de la requête distante.
        /// </summary>
        /// <param name="local">Requête géoréférencée locale.</param>
        /// <param name="remote">Requête géoréférencée distante.</param>
        /// <returns>Fusion entre la requête géoréférencée locale et distante.</returns>
        public static GeoreportRequest MergeLocalWithRemote(GeoreportRequest local, GeoreportRequest remote)
        {
            // The local identity fields, Category, Icon, ScreenshotPath, Tenant and Locale, are
            // kept from the local request. Everything else comes from the remote request. IsLocal
            // is forced to true so the result stays marked as stored on the device. PhotosUrls is
            // not copied.
            return new GeoreportRequest()
            {
                Id = local.Id,
                ServiceRequestId = local.ServiceRequestId,
                Category = local.Category,
                Icon = local.Icon,
                ScreenshotPath = local.ScreenshotPath,
                Tenant = local.Tenant,
                Status = remote.Status,
                DetailedStatus = remote.DetailedStatus,
                StatusNotes = remote.StatusNotes,
                ServiceName = remote.ServiceName,
                ServiceNotice = remote.ServiceNotice,
                ServiceCode = remote.ServiceCode,
                Description = remote.Description,
                AgencyResponsible = remote.AgencyResponsible,
                RequestedDatetime = remote.RequestedDatetime,
                UpdatedDatetime = remote.UpdatedDatetime,
                ExternalId = remote.ExternalId,
                ExpectedDatetime = remote.ExpectedDatetime,
                Address = remote.Address,
                Locale = local.Locale,
                Longitude = remote.Longitude,
                Latitude = remote.Latitude,
                IsLocal = true,
                Followed = remote.Followed,
                FollowersCount = remote.FollowersCount,
                IsCreator = remote.IsCreator
            };
        }
    }
}
