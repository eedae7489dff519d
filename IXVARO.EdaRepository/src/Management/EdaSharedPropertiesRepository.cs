/*
 * Stores name/value settings in the EdaSharedProperties table through a shared QueryExecutor.
 * AddProperties inserts only names not yet present, SetPropertyValue upserts a single name, and
 * GetAllProperties reads them back through ParseEdaSharedProperty. Two methods treat the
 * RequiredServiceVersion property as an integer gate: SetRequiredServiceVersionIfNewer raises it,
 * and ServiceVersionMeetsRequirement checks a service value against it when
 * IsServiceVersionCheckEnabled is 'true'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management;

internal sealed class EdaSharedPropertiesRepository : IEdaSharedPropertiesRepository
{
    /// <summary>
    /// Builder source shared by all methods; the constructor sets it once.
    /// </summary>
    private readonly QueryExecutor Qex;

    internal EdaSharedPropertiesRepository(QueryExecutor qex)
    {
        Qex = qex;
    }

    /// <summary>
    /// Bulk-inserts the properties whose names are not already stored, in one multi-row INSERT;
    /// existing names keep their current values.
    /// </summary>
    public void AddProperties(ICollection<EdaSharedProperty> propertiesToAdd)
    {
        // get all the current properties
        var allProperties = GetAllProperties();

        // so we only add ones that don't currently exist
        var allCurrentPropertyNames = allProperties.Select(x => x.Name).ToList();
        // Matching uses List.Contains with default string equality, which is case-sensitive on the
        // C# side. The filter is lazy and runs during the loop below.
        var toAdd = propertiesToAdd.Where(x => !allCurrentPropertyNames.Contains(x.Name));

        // prepare the SQL beginning
        var qr = Qex.ReturnsNothing()
            .AddDateTimeParameter("@lastMod", DateTime.UtcNow);

        var i = 0;
        var assignedValues = new List<string>();
        // add SQL code for each property mimicked with parameters
        foreach (var property in toAdd)
        {
            // Numbered parameters keep each row distinct: two new properties yield "(@name0,
            // @value0, @lastMod, 1, 0)" and "(@name1, @value1, @lastMod, 1, 0)", with System fixed
            // at 1 and Flags at 0.
            var cnt = i.ToString();
            string value = $"(@name{cnt}, @value{cnt}, @lastMod, 1, 0)";
            assignedValues.Add(value);
            qr.AddStringParameter("@name" + cnt, property.Name)
              .AddStringParameter("@value" + cnt, property.Value);
            i++;
        }

        // If every name already exists, or none was given, no statement runs, since an empty
        // VALUES list would be invalid.
        if (assignedValues.Count == 0)
            return;

        var inserts = string.Join("," + Environment.NewLine, assignedValues);

        var sql = $"""
                   
                   INSERT INTO [dbo].[EdaSharedProperties] 
                   ([Name], [Value], [LastMod], [System], [Flags])
                   VALUES 
                   {inserts}
                   """;

        qr.WithText(sql)
          .Execute();
    }

    public ICollection<EdaSharedProperty> GetAllProperties()
    {
        // Only Name, Value and LastMod are read; System and Flags are not mapped.
        return Qex.ReturnsCollection(ParseEdaSharedProperty)
            .WithText(/*lang=T-SQL*/"""SELECT [Name], [Value], [LastMod] FROM [dbo].[EdaSharedProperties]""")
            .Execute();
    }

    /// <summary>
    /// Returns true unless the check is enabled and the given value is below the stored
    /// requirement.
    /// </summary>
    public bool ServiceVersionMeetsRequirement(Version serviceVersion, int newServiceValue)
    {
        // The value of IsServiceVersionCheckEnabled must equal 'true'; a missing row gives NULL,
        // the IF fails, and the ELSE returns 1. A missing or non-numeric RequiredServiceVersion
        // counts as 0. If the stored value is "5", @newVal 5 gives 1 and @newVal 4 gives 0.
        return Qex.ReturnsScalar<int>()
                  .WithText(/*lang=T-SQL*/"""
                                          
                                          DECLARE @rawVal NVARCHAR(200) 
                                          DECLARE @curVal INT = 0
                                          DECLARE @result INT = 0
                                          DECLARE @isEnabled NVARCHAR(25)
                                          SET @isEnabled = (SELECT [Value] FROM [dbo].[EdaSharedProperties] WHERE [Name]=N'IsServiceVersionCheckEnabled')
                                          IF (@isEnabled = 'true')
                                              BEGIN
                                                  SET @rawVal = (SELECT [Value] FROM [dbo].[EdaSharedProperties] WHERE [Name]=N'RequiredServiceVersion')
                                                  IF (ISNUMERIC(@rawVal)<>1) SET @rawVal='0'
                                                  SET @curVal = CONVERT(INT, @rawVal)
                                                  IF (@newVal >= @curVal) SET @result=1
                                              END
                                          ELSE
                                              SET @result=1
                                          SELECT @result
                                          """)
                  .AddIntParameter("@newVal", newServiceValue)
                  .Execute() > 0;
    }

    public void SetPropertyValue(string propertyName, string propertyValue)
    {
        // Inside the transaction, the UPDLOCK and SERIALIZABLE hints hold the key range from the
        // UPDATE to the INSERT, so two callers cannot both see zero rows and insert the same name.
        // The INSERT supplies only Name and Value, so LastMod and the other columns take whatever
        // the table provides.
        Qex.ReturnsNothing()
           .WithText(/*lang=T-SQL*/"""
                                   
                                   BEGIN TRANSACTION;

                                   UPDATE [dbo].[EdaSharedProperties] WITH (UPDLOCK, SERIALIZABLE) 
                                   SET [Value] = @propertyValue, [LastMod] = @updatedDate
                                   WHERE [Name] = @propertyName;
                                    
                                   IF @@ROWCOUNT = 0
                                   BEGIN
                                     INSERT [dbo].[EdaSharedProperties]([Name], [Value]) VALUES(@propertyName, @propertyValue);
                                   END
                                    
                                   COMMIT TRANSACTION;
                                   """)
           .AddStringParameter("@propertyName", propertyName)
           .AddStringParameter("@propertyValue", propertyValue)
           .AddDateTimeParameter("@updatedDate", DateTime.UtcNow)
           .Execute();
    }
    /// <summary>
    /// Raises RequiredServiceVersion only when the new value is strictly greater, and returns true
    /// only in that case.
    /// </summary>
    public bool SetRequiredServiceVersionIfNewer(Version serviceVersion, int newServiceValue)
    {
        // The display form keeps only Major and Minor, e.g. a Version of 3.7.1 gives "3.7".
        var newValString = $"{serviceVersion.Major}.{serviceVersion.Minor}";
        // Both properties are updated, or inserted with System = 1, together. If the stored value
        // is "12", @newVal 13 stores "13" plus the version string and returns 1, while @newVal 12
        // leaves both untouched and returns 0.
        return Qex.ReturnsScalar<int>()
           .WithText(/*lang=T-SQL*/"""
                                   
                                   DECLARE @rawVal NVARCHAR(200)
                                   DECLARE @curVal INT = 0
                                   DECLARE @result INT = 0
                                   SET @rawVal = (SELECT [Value] FROM [dbo].[EdaSharedProperties] WHERE [Name]=N'RequiredServiceVersion')
                                   IF (ISNUMERIC(@rawVal)<>1) SET @rawVal='0'
                                   SET @curVal = CONVERT(INT, @rawVal)
                                   IF(@newVal > @curVal)
                                   BEGIN
                                       SET @result=1
                                       IF EXISTS(SELECT * FROM [dbo].[EdaSharedProperties] WHERE [Name]=N'RequiredServiceVersion')
                                           UPDATE [dbo].[EdaSharedProperties] SET [Value]=CAST(@newVal AS NVARCHAR(MAX)), [LastMod] = getutcdate() WHERE [Name]=N'RequiredServiceVersion'
                                       ELSE
                                           INSERT INTO [dbo].[EdaSharedProperties] ([Name], [Value], [System]) VALUES (N'RequiredServiceVersion', CAST(@newVal AS NVARCHAR(MAX)), 1)

                                       IF EXISTS(SELECT * FROM [dbo].[EdaSharedProperties] WHERE [Name]=N'RequiredServiceVersionString')
                                           UPDATE [dbo].[EdaSharedProperties] SET [Value]=@newValString, [LastMod] = getutcdate() WHERE [Name]=N'RequiredServiceVersionString'
                                       ELSE
                                           INSERT INTO [dbo].[EdaSharedProperties] ([Name], [Value], [System]) VALUES (N'RequiredServiceVersionString', @newValString, 1)
                                   END
                                   SELECT @result
                                   """)
           .AddIntParameter("@newVal", newServiceValue)
           .AddStringParameter("@newValString", newValString)
           .Execute() > 0;
    }

    /// <summary>
    /// Reads by column name, matching the three columns selected by GetAllProperties.
    /// </summary>
    private static EdaSharedProperty ParseEdaSharedProperty(System.Data.Common.DbDataReader r)
    {
        return new EdaSharedProperty
        {
            Name = r.GetString("Name"),
            Value = r.GetString("Value"),
            LastMod = r.GetDateTime("LastMod")
        };
    }
}
