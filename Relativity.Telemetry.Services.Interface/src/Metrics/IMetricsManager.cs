using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Telemetry.DataContracts.Shared;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// Defines the Metrics Collection Service
	/// </summary>
	[WebService("Metrics Manager")]

	[ServiceAudience(Audience.Public)]
	public interface IMetricsManager : IDisposable
	{
		/// <summary>
		/// Logs a Count metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="count">The metric to record, a number greater than 0.</param>
		/// <returns></returns>
		Task LogCountAsync(string bucket, Guid workspaceGuid, long count);

		/// <summary>
		/// Logs a Count metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="count">The metric to record, a number greater than 0.</param>
		/// <returns></returns>
		Task LogCountAsync(string bucket, Guid workspaceGuid, string workflowID, long count);

		/// <summary>
		/// Logs a Count metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="count">The metric to record, a number greater than 0.</param>
		/// <returns></returns>
		Task LogCountAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long count);

		/// <summary>
		/// Logs a Count metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="count">The metric to record, a number greater than 0.</param>
		/// <returns></returns>
		Task LogCountAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long count);

		/// <summary>
		/// Logs a gauge metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="value">The value to record, a number</param>
		/// <returns></returns>
		Task LogGaugeAsync(string bucket, Guid workspaceGuid, long value);

		/// <summary>
		/// Logs a gauge metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">The value to record, a number</param>
		/// <returns></returns>
		Task LogGaugeAsync(string bucket, Guid workspaceGuid, string workflowID, long value);

		/// <summary>
		/// Logs a gauge metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="value">The value to record, a number</param>
		/// <returns></returns>
		Task LogGaugeAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value);

		/// <summary>
		/// Logs a gauge metric.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">The value to record, a number</param>
		/// <returns></returns>
		Task LogGaugeAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value);

		/// <summary>
		/// Logs the Duration of an operation with a Long timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsLongAsync(string bucket, Guid workspaceGuid, long milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Long timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsLongAsync(string bucket, Guid workspaceGuid, string workflowID, long milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Double timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsDoubleAsync(string bucket, Guid workspaceGuid, double milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Double timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsDoubleAsync(string bucket, Guid workspaceGuid, string workflowID, double milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Long timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsLongAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Long timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsLongAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Double timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsDoubleAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double milliseconds);

		/// <summary>
		/// Logs the Duration of an operation with a Double timestamp precision. 
		/// The best way to do this is to wrap a using statement around the operation that you want to do...
		/// using(_collector.LogDuration("FooBucket")){
		///		// some long running operation...
		/// }
		/// The operation will be measured with a Stopwatch and the elapsed milliseconds recorded to the collector.
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="milliseconds">The milliseconds to record for the metric</param>
		/// <returns></returns>
		Task LogTimerAsDoubleAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double milliseconds);

		/// <summary>
		/// Logs a point in time metric with a string value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeStringAsync(string bucket, Guid workspaceGuid, string value);

		/// <summary>
		/// Logs a point in time metric with a string value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeStringAsync(string bucket, Guid workspaceGuid, string workflowID, string value);

		/// <summary>
		/// Logs a point in time metric with a string value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeStringAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string value);

		/// <summary>
		/// Logs a point in time metric with a string value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeStringAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, string value);

		/// <summary>
		/// Logs a point in time metric with a long value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeLongAsync(string bucket, Guid workspaceGuid, long value);

		/// <summary>
		/// Logs a point in time metric with a long value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeLongAsync(string bucket, Guid workspaceGuid, string workflowID, long value);

		/// <summary>
		/// Logs a point in time metric with a long value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeLongAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value);

		/// <summary>
		/// Logs a point in time metric with a long value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeLongAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value);

		/// <summary>
		/// Logs a point in time metric with a double value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeDoubleAsync(string bucket, Guid workspaceGuid, double value);

		/// <summary>
		/// Logs a point in time metric with a double value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeDoubleAsync(string bucket, Guid workspaceGuid, string workflowID, double value);

		/// <summary>
		/// Logs a point in time metric with a double value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeDoubleAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double value);

		/// <summary>
		/// Logs a point in time metric with a double value
		/// </summary>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with</param>
		/// <param name="value">A scalar value to record to the metric</param>
		/// <returns></returns>
		Task LogPointInTimeDoubleAsync(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double value);

		/// <summary>
		/// Sends several prepared metrics in one call instead of one call per value. An empty list
		/// sends nothing useful.
		/// </summary>
		Task LogMetricsAsync(List<MetricRef> metrics);
	}
}
