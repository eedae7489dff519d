using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.WorkflowEngine.Common
{
	public sealed class TaskConfigurationData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TaskConfigurationData"/> class.
		/// </summary>
		/// <param name="taskServerConstraints"><see cref="ICollection{T}"/>(<see cref="TaskServerConstraint"/>) to be used in the returned instance of this <see cref="TaskConfigurationData"/>.</param>
		/// <param name="taskInstanceConstraints"><see cref="ICollection{T}"/>(<see cref="TaskInstanceConstraint"/>) to be used in the returned instance of this <see cref="TaskConfigurationData"/>.</param>
		public TaskConfigurationData(ICollection<TaskServerConstraint> taskServerConstraints, ICollection<TaskInstanceConstraint> taskInstanceConstraints)
		{
			this.TaskServerLimitations = taskServerConstraints ?? throw new ArgumentNullException(nameof(taskServerConstraints));
			this.TaskInstanceLimitations = taskInstanceConstraints ?? throw new ArgumentNullException(nameof(taskInstanceConstraints));
		}

		/// <summary>
		/// Gets a collection of <see cref="TaskInstanceConstraint"/> to be used by this <see cref="TaskConfigurationData"/>.
		/// </summary>
		public ICollection<TaskInstanceConstraint> TaskInstanceLimitations { get; }

		/// <summary>
		/// Gets a collection of <see cref="TaskServerConstraint"/> to be used by this <see cref="TaskConfigurationData"/>.
		/// </summary>
		public ICollection<TaskServerConstraint> TaskServerLimitations { get; }

		/// <summary>
		/// Method that will filter the provided server listing based on the defined constraints for this <see cref="TaskConfigurationData"/>.
		/// This method will reduce servers with any exclusions that apply and/or reduce the white-list of servers that the defined
		/// tasks can be run on.
		/// </summary>
		/// <param name="serverListing">
		/// Collection of <see cref="string"/> that providing the list of available servers that can be used.
		/// This is forced to be in this specific order for the purposes of allowing calls to determine the available slot
		/// for a task to find a candidate that can be used.
		/// </param>
		/// <param name="taskDefinitionId"><see cref="TaskDefinitionId"/> for the candidate potential task.</param>
		/// <returns>
		/// <see cref="ICollection{T}"/> of <see cref="string"/> representing the servers that can be returned from the <paramref name="serverListing"/> given as a parameter
		/// from the defined constraints.
		/// </returns>
		public ICollection<string> FilterServerlistByAllowAndBlockListing(ICollection<string> serverListing, TaskDefinitionId taskDefinitionId)
		{
			// Only rules for this task definition count. Rules for other tasks never affect this
			// result.
			IList<TaskServerConstraint> taskConfigs = this.TaskServerLimitations
				.Where(x => x.TaskDefinitionId == taskDefinitionId)
				.ToList();

			// Return what we have if we don't have any rules for this task.
			if (taskConfigs.Count == 0)
			{
				// With no rules, the caller's own collection object is returned, not a copy.
				return serverListing;
			}

			// These are the Allowed rules only.
			var allowedServerIds = taskConfigs
				.Where(x => x.Allowed)
				.ToList();

			// There are some server allowances for this task so it should take precedence
			// over all of the exclusions.
			IList<string> approvedServerList = allowedServerIds
				.Select(x => x.ServerName)
				.ToList();

			// If there is any allow rule, it is the only thing that decides, and block rules are
			// ignored. For example, allow {A,B} with servers {A,C} gives {A}.
			if (approvedServerList.Count > 0)
			{
				// We have an approved list of services so let's just send it back.
				return approvedServerList
					.Intersect(serverListing)
					.ToList();
			}
			else
			{
				// We don't have an approved list of servers, so we will revert to the exclusions.
				IEnumerable<string> exclusiveServers = allowedServerIds
					.Where(x => x.Exclusive)
					.Select(x => x.ServerName);

				// Except also removes duplicate names from the listing.
				IEnumerable<string> serverListingResult = serverListing.Except(exclusiveServers);

				IList<string> blockedServerList = taskConfigs
					.Where(x => !x.Allowed)
					.Select(x => x.ServerName)
					.ToList();

				// The result is the listing minus the blocked names. For example, {A,B,C} minus
				// block {B} gives {A,C}.
				return serverListingResult
					.Except(blockedServerList)
					.ToList();
			}
		}

		/// <summary>
		/// A rule with a null or empty ServerName means a limit across all servers for this task.
		/// </summary>
		public int GetNumberOfConfiguredGlobalSlots(TaskDefinitionId taskDefinitionId)
		{
			// SingleOrDefault throws if two matching rules exist. At most one global rule is
			// allowed per task.
			TaskInstanceConstraint? globalConstraint = this.TaskInstanceLimitations.SingleOrDefault(x => x.TaskDefinitionId == taskDefinitionId && string.IsNullOrEmpty(x.ServerName));

			// No rule means no limit, which is shown as int.MaxValue. Callers should not add to
			// it, or it can overflow.
			return globalConstraint?.NumberOfAllowedInstances ?? int.MaxValue;
		}

		public int GetNumberOfConfiguredTaskInstances(TaskDefinitionId taskDefinitionId, string serverName)
		{
			// An exact, case-sensitive name match is used. Duplicate rules cause an exception.
			TaskInstanceConstraint? taskInstanceTotal = this.TaskInstanceLimitations.SingleOrDefault(x => x.TaskDefinitionId == taskDefinitionId && x.ServerName == serverName);

			return taskInstanceTotal?.NumberOfAllowedInstances ?? int.MaxValue;
		}

		public int GetNumberOfServerMaxTaskInstances(string serverName)
		{
			// A rule whose TaskDefinitionId equals NoId (value 0) limits all tasks on the named
			// server.
			TaskInstanceConstraint? serverLimit = this.TaskInstanceLimitations.SingleOrDefault(x => x.TaskDefinitionId == TaskDefinitionId.NoId && x.ServerName == serverName);
			return serverLimit?.NumberOfAllowedInstances ?? int.MaxValue;
		}
	}
}
