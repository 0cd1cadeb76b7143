using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Net.Http;
using System.Threading.Tasks;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

using Velmetix.Core;

namespace Cocktail.Model.Data
{
  /// <summary>
  /// Google Sheets backed data source. The sheet list, the headers and the rows are reloaded in
  /// that order on each Update, and the OAuth token is cached per project under the application
  /// data path.
  /// </summary>
  [Identifier("Name", Type = "GoogleSheets", Default = "GoogleSheets *")]
  [Serializable]
  public class GoogleSheetsDataSource : DataSource
  {
    #region Private Attributes
    private SheetsService m_service;
    private int m_numSpreadsheetRows;
    private bool m_suppressReauthEvent;
    #endregion Private Attributes

    #region Constructor
    public GoogleSheetsDataSource()
    {
    }
    #endregion Constructor

    #region Public Properties
    [StringProperty("Google Sheet ID", ReadOnly = true)]
    public string SpreadsheetId { get; set; }
    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// Authorizes without forcing a fresh sign-in, so a cached token is reused when present, and
    /// then loads everything synchronously.
    /// </summary>
    public override async Task<bool> Initialize()
    {
      // Do the initial authorization without forcing reauthorization
      UserCredential credential = await AuthorizeGoogleApp(false);

      Update();

      return true;
    }

    private static readonly string[] s_Scopes = { SheetsService.Scope.SpreadsheetsReadonly };
    private static readonly string s_ApplicationName = "Project Cocktail";

    /// <summary>
    /// Builds m_service from a credential. The token store path must match the one in
    /// ClearUserCredential, or reauthorization would clear a different folder.
    /// </summary>
    private async Task<UserCredential> AuthorizeGoogleApp(bool forceReauthorize)
    {
      UserCredential credential;

      string tokenstorepath = Globals.AppDataPath + Globals.Instance.CurrentProject.UniqueId + @"\LocDestoyed";
      using (MemoryStream stream = new MemoryStream())
      using (StreamWriter writer = new StreamWriter(stream))
      {
        writer.Write(@"{""installed"":{""client_id"":""YOUR_CLIENT_ID.apps.googleusercontent.com"",""project_id"":""YOUR_PROJECT_ID"",""auth_uri"":""https://accounts.google.com/o/oauth2/auth"",""token_uri"":""https://accounts.google.com/o/oauth2/token"",""auth_provider_x509_cert_url"":""https://www.googleapis.com/oauth2/v1/certs"",""client_secret"":""YOUR_CLIENT_SECRET"",""redirect_uris"":[""urn:ietf:wg:oauth:2.0:oob"",""http://localhost""]}}");
        // The writer buffers, so it must be flushed and the stream rewound before FromStreamAsync
        // reads it. Otherwise the parser sees an empty stream.
        writer.Flush();
        stream.Position = 0;

        GoogleClientSecrets secret = await GoogleClientSecrets.FromStreamAsync(stream);
        credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(secret.Secrets, s_Scopes, "user", CancellationToken.None, new FileDataStore(tokenstorepath, false));

        Console.WriteLine("Google Credential-stored in " + tokenstorepath);

        // Revoking happens after the broker has returned a credential, so ReauthorizeAsync
        // replaces the one just obtained.
        if (forceReauthorize)
        {
          await credential.RevokeTokenAsync(CancellationToken.None);
          await GoogleWebAuthorizationBroker.ReauthorizeAsync(credential, CancellationToken.None);
        }

        m_service = new SheetsService(new BaseClientService.Initializer()
        {
          HttpClientInitializer = credential,
          ApplicationName = s_ApplicationName,
        });
      }

      return credential;
    }

      /// <summary>
      /// Stays LastUpdateSucceeded = false on every early return, such as when there is no
      /// connection.
      /// </summary>
      public override void Update()
    {
      LastUpdateSucceeded = false;

      if (!ConnectionExists())
      {
        Globals.Instance.Log.Error("Failed to update data source " + Name + " because no connection to Google Sheets could be established");
        return;
      }

      // Reset before loading, because the load calls set it again through
      // IndicatesReauthorizationRequired.
      RequiresReauthorization = false;

      UpdateSheetNames();
      // SheetNames is empty when the spreadsheet could not be read, including the reauthorization
      // and not-found cases.
      if (SheetNames.Count > 0)
      {
        // Notifications are paused so the column removals and additions in UpdateHeaders and
        // UpdateRows don't each fire. ForceRefresh then publishes the result once.
        Columns.ChangeNotificationEnabled = false;

        UpdateHeaders();
        UpdateRows();

        Columns.ChangeNotificationEnabled = true;
        Columns.ForceRefresh();
      }
      else if (!RequiresReauthorization)
      {
        // Failures that call for a new sign-in have already logged their own message
        Globals.Instance.Log.Error("Failed to update data source " + Name + " because no sheets are available to load");
      }

      // Suppressed while Reauthorize runs, since that caller reads the outcome from its return
      // value instead.
      if (RequiresReauthorization && !m_suppressReauthEvent)
      {
        ReauthorizationRequired?.Invoke(this, EventArgs.Empty);
      }

      ReportUpdateResult();
    }

    // True when the cached sign-in can no longer be used and the user must
    // sign in again.
    [XmlIgnore]
    public bool RequiresReauthorization { get; private set; }

    // Raised when the data source concludes that a fresh sign-in is required.
    public event EventHandler ReauthorizationRequired;

    // Inspects a failure to decide whether retrying is pointless. A rejected token
    // or a 401/403 from the Sheets API flags RequiresReauthorization; a 404 is logged
    // without it. Returns true in all of these cases and false for other failures,
    // which keep the generic retry handling.
    private bool IndicatesReauthorizationRequired(Exception e)
    {
      // Walks the inner exceptions because the auth and API errors may arrive wrapped in other
      // exceptions.
      for (Exception ex = e; ex != null; ex = ex.InnerException)
      {
        if (ex is Google.Apis.Auth.OAuth2.Responses.TokenResponseException)
        {
          Globals.Instance.Log.Error("Failed to update data source " + Name + " because the saved Google sign-in is no longer valid. Reauthorize the data source to continue using this Google Sheet.");
          RequiresReauthorization = true;
          return true;
        }

        if (ex is Google.GoogleApiException apiEx)
        {
          switch (apiEx.HttpStatusCode)
          {
            case System.Net.HttpStatusCode.Unauthorized:
              Globals.Instance.Log.Error("Failed to update data source " + Name + " because the saved Google sign-in is no longer valid. Reauthorize the data source to continue using this Google Sheet.");
              RequiresReauthorization = true;
              return true;
            // Flagged for reauthorization so the user can sign in with an account that has access.
            case System.Net.HttpStatusCode.Forbidden:
              Globals.Instance.Log.Error("Failed to update data source " + Name + " because the authorized Google account does not have access to this sheet.");
              RequiresReauthorization = true;
              return true;
            // Stops the retries without flagging reauthorization, so no ReauthorizationRequired
            // event is raised for a wrong ID.
            case System.Net.HttpStatusCode.NotFound:
              Globals.Instance.Log.Error("Failed to update data source " + Name + " because the Google Sheet could not be found. Check the Sheet ID. If you do not have permission to access the Sheet anymore, you will need to reauthorize this data source to use it again");
              return true;
          }
        }
      }

      return false;
    }

    // Clears the cached Google credential for this project, runs the sign-in flow
    // again and reloads the data. Returns true if the data source finished a fresh
    // update with a valid credential.
    public async Task<bool> Reauthorize()
    {
      try
      {
        // Drop the previously cached credential so GoogleWebAuthorizationBroker will
        // not find a stale one and instead run the interactive flow.
        await ClearUserCredential();

        // Run the full sign-in/consent flow, then reload
        await AuthorizeGoogleApp(false);

        // Set before Update so the event is not raised. The finally block restores it even if an
        // exception is thrown.
        m_suppressReauthEvent = true;
        RequiresReauthorization = false;
        Update();

        return !RequiresReauthorization;
      }
      catch (Exception e)
      {
        Globals.Instance.Log.Error("Failed to reauthorize data source " + Name, e);
        return false;
      }
      finally
      {
        m_suppressReauthEvent = false;
      }
    }

    private async Task ClearUserCredential()
    {
      string tokenstorepath = Globals.AppDataPath + Globals.Instance.CurrentProject.UniqueId + @"\LocDestoyed";
      // Clears every token stored in this project's folder, not only the "user" entry.
      await new FileDataStore(tokenstorepath, false).ClearAsync();
    }

    public static bool ConnectionExists()
    {
      try
      {
        using (var client = new HttpClient())
        {
          // Blocks on the request. Any exception, such as no network or DNS failure, is reported
          // as no connection.
          return client.GetAsync("https://sheets.googleapis.com/$discovery/rest?version=v4").Result.IsSuccessStatusCode;
        }
      }
      catch
      {
        return false;
      }
    }
    #endregion Public Methods

    #region Protected Methods
    /// <summary>
    /// Rebuilds Columns from the header sheet. On any failure Columns is left unchanged, apart from
    /// the steps already done.
    /// </summary>
    protected void UpdateHeaders()
    {
      // Reload the sheet with headers
      try
      {
        IList<IList<object>> rows = null;
        ValueRange result = null;
        int numTries = 0;

        // The Google Sheets library doesn't have any way to specify a timeout, and
        // simply throws an exception when its internal timeout comes up. So we loop
        // around it until we get a result. Eventually we may wish to show status
        // or allow canceling.
        string sheetName = SheetNames[0];

        // Use the language-specific sheet if available
        string language = (string)Globals.Instance.CurrentProject.DefaultLanguage;
        // Uses the sheet mapped to the project's default language, matched case-insensitively, and
        // falls back to the first tab.
        if (!string.IsNullOrEmpty(language) && LocalizationSheets.Count > 0)
        {
          LanguageSheetMap sheetMap = LocalizationSheets.FirstOrDefault(a => string.Equals(a.Language, language, StringComparison.OrdinalIgnoreCase));
          if (sheetMap != null)
          {
            sheetName = sheetMap.Sheet;
          }
        }

        var newColumns = new List<DataSourceColumn>();
        var usedColumns = new Dictionary<string, DataSourceColumn>();
        // Up to 3 attempts. After failed attempts it sleeps 1 s, 2 s, then 3 s, so three failures
        // cost about 6 s before giving up.
        while (result == null && numTries < 3)
        {
          try
          {
            // The sheet name is quoted so that names with spaces form a valid A1 range.
            var request = m_service.Spreadsheets.Values.Get(SpreadsheetId, @"'" + sheetName + @"'");
            // COLUMNS makes each entry of Values one sheet column, with the header at index 0.
            request.MajorDimension = SpreadsheetsResource.ValuesResource.GetRequest.MajorDimensionEnum.COLUMNS;
            result = request.Execute();
          }
          catch (Exception e)
          {
            if (IndicatesReauthorizationRequired(e))
            {
              // Retrying cannot help here, and the reason has already been logged.
              return;
            }

            Globals.Instance.Log.Warning("Loading headers of data source " + Name + " failed on attempt " + (numTries + 1) + " with a " + e.GetType().Name + ": " + e.Message);
            ++numTries;
            Thread.Sleep(1000 * numTries);
          }
        }

        if (result == null)
        {
          Globals.Instance.Log.Error("Failed to connect to data source " + Name + " after 3 attempts");
          return;
        }
        else if (numTries > 0)
        {
          Globals.Instance.Log.Info("Connection to data source " + Name + " succeeded after retrying");
        }

        // Add the sheet name column first, so it will be included in the default view
        DataSourceColumn column = Columns["Sheet"];
        // A Sheet column that already exists is kept by listing it in usedColumns. SourceIndex -1
        // marks a column that is not read from the sheet.
        if (column != null)
        {
          usedColumns.Add(column.Header, column);
        }
        else
        {
          column = new DataSourceColumn() { Header = "Sheet", SourceIndex = -1 };
          newColumns.Add(column);
          
          // Populate the unique values right off, since we already know what they will be
          column.UniqueValues.Add(Name);
        }

        // Each "row" is actually the contents of a column
        rows = result.Values;
        if (rows == null || rows.Count == 0)
        {
          Globals.Instance.Log.Error("Failed to update data source " + Name + " because sheet " + sheetName + " is empty");
          return;
        }
        // The API drops trailing empty cells, so columns differ in length. For columns of 5, 8 and
        // 3 entries this gives 7 data rows.
        m_numSpreadsheetRows = rows.Max(a => a.Count) - 1;

        // Compute distinct header values from the first value in each column
        List<string> headerValues = new List<string>(rows.Count);
        for (int i = 0; i < rows.Count; ++i)
        {
          var row = rows[i];
          // An empty column yields a null header.
          headerValues.Add(row.Count > 0 ? row[0]?.ToString() : null);
        }
        var headers = ColumnMap.Create(headerValues);

        // When Emit returns false, nothing below runs and Columns keeps its previous contents.
        if (!headers.Emit(Name))
        {
          return;
        }

        // Columns are defined as the intersection between sheet columns and previously defined columns,
        // which may originate with another data source
        foreach (var mapping in headers.AllEntries())
        {
          // mapping.Index() indexes the column list returned by the COLUMNS request.
          var sheetColumn = rows[mapping.Index()];
          column = Columns[mapping.Name()];
          if (column != null)
          {
            column.SourceIndex = mapping.Index();
            usedColumns.Add(column.Header, column);
            column.UniqueValues.Clear();
          }
          else
          {
            // Brand new column
            column = new DataSourceColumn()
            {
              Header = mapping.Name(),
              SourceIndex = mapping.Index()
            };
            newColumns.Add(column);
          }

          // Compute distinct column values
          if (sheetColumn.Count > 1)
          {
            // Skip(1) leaves out the header. Null cells are recorded as empty strings.
            foreach (var value in sheetColumn.Skip(1).Distinct())
            {
              column.UniqueValues.Add(value?.ToString() ?? string.Empty);
            }
          }
        }

        // The variant column is rebuilt while the rows are loaded
        if (Columns["Variant"] != null)
        {
          // Removed here and recreated by LoadSheet from the variants on the default sheet.
          Columns.Remove("Variant");
        }

        // Remove columns that no longer exist
        var removeKeys = Columns.Keys.Except(usedColumns.Keys).ToArray();
        for (int i = 0; i < removeKeys.Length; ++i)
        {
          Columns.Remove(removeKeys[i]);
        }

        // Add any new columns (do this last so columns aren't added and removed for records that have
        // been invalidated)
        for (int i = 0; i < newColumns.Count; ++i)
        {
          column = newColumns[i];
          Columns[column.Header] = column;
        }
      }
      catch (Exception e)
      {
        Globals.Instance.Log.Error("Failed to load columns for data source " + Name + " because of an unexpected error", e);
      }
    }

    protected void UpdateSheetNames()
    {
      // Cleared first, so any failure below leaves it empty, which Update treats as nothing to
      // load.
      SheetNames.Clear();
      
      // Reload the spreadsheet
      try
      {
        int numTries = 0;

        // The Google Sheets library doesn't have any way to specify a timeout, and
        // simply throws an exception when its internal timeout comes up. So we loop
        // around it until we get a result. Eventually we may wish to show status
        // or allow canceling.
        Spreadsheet spreadsheet = null;
        while (spreadsheet == null && numTries < 3)
        {
          try
          {
            spreadsheet = m_service.Spreadsheets.Get(SpreadsheetId).Execute();
          }
          catch (Exception e)
          {
            if (IndicatesReauthorizationRequired(e))
            {
              return;
            }

            ++numTries;

            Globals.Instance.Log.Warning("Loading sheets of data source " + Name + " failed on attempt " + numTries + " with a " + e.GetType().Name + ": " + e.Message);
            Thread.Sleep(1000 * numTries);
          }
        }

        if (spreadsheet == null)
        {
          Globals.Instance.Log.Error("Failed to connect to data source " + Name + " after 3 attempts");
          return;
        }
        else if (numTries > 0)
        {
          Globals.Instance.Log.Info("Connection to data source " + Name + " succeeded after retrying");
        }

        // Tab order is kept, so SheetNames[0] is the first tab and acts as the fallback sheet.
        foreach (Sheet sheet in spreadsheet.Sheets)
        {
          SheetNames.Add(sheet.Properties.Title);
        }
      }
      catch (Exception e)
      {
        Globals.Instance.Log.Error("Failed to connect to Google Sheets data source " + Name + " because of an unexpected error", e);
      }

      // If for some reason we can't read the Localization Sheets, populate it with the default
      if (SheetNames.Count > 0 && LocalizationSheets.Count == 0 && !string.IsNullOrEmpty((string)Globals.Instance.CurrentProject.DefaultLanguage))
      {
        LocalizationSheets.Add(new LanguageSheetMap((string)Globals.Instance.CurrentProject.DefaultLanguage, SheetNames[0]));
      }
    }

    protected void UpdateRows()
    {
      int rowNumber;
      // Cleared before validation, so a failed load leaves no rows instead of stale ones.
      m_cachedRows.Clear();
      AllIds.Clear();
      NumRows = 0;

      // Reload the sheets
      try
      {
        if (!ColumnNameValid(IdColumn))
        {
          Globals.Instance.Log.Error("Failed to update data source " + Name + " because no ID column was specified");
          return;
        }
        DataSourceColumn idColumn = Columns[IdColumn];
        if (idColumn == null)
        {
          Globals.Instance.Log.Error("Column " + IdColumn + " was not found on data source " + Name + ", so no rows were loaded");
          return;
        }
        LanguageSheetMap defaultSheet = ResolveDefaultSheet();
        if (defaultSheet == null)
        {
          return;
        }

        // The default sheet goes first: it defines the canonical source rows
        List<LanguageSheetMap> maps = new List<LanguageSheetMap> { defaultSheet };
        // Languages compare case-insensitively. A null language counts as the empty string.
        HashSet<string> seenLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { defaultSheet.Language ?? string.Empty };
        foreach (LanguageSheetMap map in LocalizationSheets)
        {
          // Compared by reference so the default map is not added twice. Another map with the
          // default's language is rejected by seenLanguages.
          if (!ReferenceEquals(map, defaultSheet))
          {
            if (!seenLanguages.Add(map.Language ?? string.Empty))
            {
              Globals.Instance.Log.Warning("Failed to update data source " + Name + " with more than one sheet per language; ignoring extra " + map.Language + " sheet");
            }
            else
            {
              maps.Add(map);
            }
          }
        }

        // In a single batch request, load the rows from each sheet that we need
        rowNumber = 1;
        var sheetRequests = maps.Select(a => '\'' + a.Sheet + '\'').ToList();
        var valueRanges = BatchGetValues(sheetRequests);
        if (valueRanges == null)
        {
          return;
        }

        for (int i = 0; i < maps.Count; ++i)
        {
          // If fewer ranges come back than were requested, the missing ones are passed as null and
          // LoadSheet warns about them.
          var valueRange = i < valueRanges.Count ? valueRanges[i] : null;
          // Maps are loaded in order, so the default sheet's rows are cached before any other
          // sheet is loaded.
          LoadSheet(maps[i], idColumn, object.ReferenceEquals(maps[i], defaultSheet), valueRange);
        }
      }
      catch (Exception e)
      {
        Globals.Instance.Log.Error("Failed to load Google Sheets rows for data source " + Name + " because of an unexpected error", e);
      }
    }

    private IList<ValueRange> BatchGetValues(IList<string> sheetRequests)
    {
      int numTries = 0;
      BatchGetValuesResponse response = null;
      while (response == null && numTries < 3)
      {
        try
        {
          var request = m_service.Spreadsheets.Values.BatchGet(SpreadsheetId);
          // batchGet returns the ranges in the order requested, which keeps valueRanges aligned
          // with maps.
          request.Ranges = new Google.Apis.Util.Repeatable<string>(sheetRequests);
          response = request.Execute();
        }
        catch (Exception e)
        {
          if (IndicatesReauthorizationRequired(e))
          {
            return null;
          }

          Globals.Instance.Log.Warning("Loading rows of data source " + Name + " failed on attempt " + (numTries + 1) + " with a " + e.GetType().Name + ": " + e.Message);
          ++numTries;
          Thread.Sleep(1000 * numTries);
        }
      }

      if (response == null)
      {
        Globals.Instance.Log.Error("Failed to connect to data source " + Name + " after 3 attempts");
        return null;
      }
      else if (numTries > 0)
      {
        Globals.Instance.Log.Info("Connection to data source " + Name + " succeeded after retrying");
      }
      return response.ValueRanges;
    }

    private void LoadSheet(LanguageSheetMap map, DataSourceColumn idColumn, bool isDefaultSheet, ValueRange result)
    {
      char[] variantSeparators = new char[] { ',', ';' };
      var cachedRowsMap = new Dictionary<string, Dictionary<string, object>>();
      // Registered before the checks, so a sheet that yields no rows still has an empty entry for
      // its language.
      m_cachedRows.Add(map.Language, cachedRowsMap);

      DataSourceColumn variantsColumn = null;
      if (ColumnNameValid(VariantsColumn))
      {
        variantsColumn = Columns[VariantsColumn];
      }

      if (idColumn != null)
      {
        // No major dimension is set, so Values is row-major and Values[0] holds this sheet's
        // headers.
        if (result == null || result.Values == null || result.Values.Count == 0)
        {
          Globals.Instance.Log.Warning("There are no rows on sheet " + map.Sheet + " with the language " + map.Language + " to load. Will load the data source " + Name + " but no data will be available on that sheet/language");
          return;
        }

        // Build this sheet's own header map from its first row.
        var headerTexts = new List<string>(result.Values[0].Count);
        foreach (var value in result.Values[0])
        {
          headerTexts.Add(value?.ToString());
        }
        var sheetColumns = ColumnMap.Create(headerTexts);

        // The ID column is looked up by header in this sheet, so its column order may differ from
        // the default sheet.
        int idIndex = sheetColumns.Index(idColumn.Header);
        if (idIndex < 0)
        {
          Globals.Instance.Log.Error("Column " + idColumn.Header + " was not found in sheet " + map.Sheet + " of data source " + Name + ".");
          return;
        }

        // Any variants values specified in the sheet for a row will take precedence over those
        // defined in the Default sheet. If there is no "Variants" column on the non-default sheet,
        // the non-default sheet will inherit from the default sheet
        int variantsIndex = variantsColumn != null ? sheetColumns.Index(VariantsColumn) : -1;

        List<string> allVariants = new List<string>();

        // We don't start at row 0 because that's just headers
        for (int i = 1; i < result.Values.Count; ++i)
        {
          IEnumerable<string> variants = null;
          var row = result.Values[i];
          // Rows whose trimmed cells end before the ID column have no ID and are skipped.
          if (row.Count == 0 || idIndex >= row.Count)
          {
            continue;
          }

          // We need a valid ID in order to add a row
          string id = row[idIndex]?.ToString() ?? string.Empty;
          if (string.IsNullOrWhiteSpace(id))
          {
            // i + 1 is the 1-based sheet row, so i = 1 reports row 2.
            Globals.Instance.Log.Warning("Row " + (i + 1) + " in sheet " + map.Sheet + " of data source " + Name + " has an empty " + idColumn.Header + " and will not be available");
            continue;
          }

          // Determine which variants apply to the row
          if (variantsIndex >= 0 && variantsIndex < row.Count)
          {
            // Splits on ',' or ';' and drops empty pieces. "A; B,,C" gives "A", " B" and "C",
            // which are then trimmed.
            variants = (row[variantsIndex]?.ToString() ?? string.Empty).Split(variantSeparators, StringSplitOptions.RemoveEmptyEntries);
          }
          // If there's no variants column in this sheet, use the variants from the default sheet
          else if (variantsColumn != null && !isDefaultSheet)
          {
            variants = VariantsFromDefaultSheet(id, idColumn);
          }

          // Rows without variants get the default variant
          if (variants == null || !variants.Any())
          {
            variants = new List<string>() { "Default" };
          }

          // A row can hold multiple variants. Create an entry for each
          foreach (string s in variants)
          {
            // Only spaces are trimmed, so tabs around a variant name are kept.
            string variant = s.Trim(' ');
            allVariants.Add(variant);

            Dictionary<string, object> rowData = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (isDefaultSheet)
            {
              // Tag the row with the sheet it came from
              rowData.Add("Sheet", Name);
            }

            // Duplicate entries may exist when variants are involved. Whether duplicates appear depends
            // on how the translator wants to manage complexity in their workflow, given the available columns.
            // For instance, a translator may choose to not define a context or comment for the variant,
            // preferring there be multiple rows containing the same ID + Original text combination
            var values = new List<string>(row.Count);
            foreach (var value in row)
            {
              values.Add(value?.ToString() ?? string.Empty);
            }
            foreach (var kvp in sheetColumns.Row(values))
            {
              // The first value for a key wins, so the Sheet tag added above is not overwritten by
              // a sheet column of that name.
              if (!rowData.ContainsKey(kvp.Key))
              {
                rowData.Add(kvp.Key, kvp.Value);
              }
            }
            if (isDefaultSheet)
            {
              // The indexer overwrites any sheet column called Variant.
              rowData["Variant"] = variant;
            }

            // Compute the unique ID for this variant
            string fullId = id + InnerRowDelimiter + variant;

            // Add it!
            try
            {
              // Add throws on a duplicate fullId. AllIds and NumRows are updated only after the
              // add succeeds, so duplicates are not counted.
              cachedRowsMap.Add(fullId, rowData);
              if (isDefaultSheet)
              {
                AllIds.Add(fullId);
                ++NumRows;
              }
            }
            catch (Exception e)
            {
              Globals.Instance.Log.Error("A row that has the ID " + fullId + " already exists on data source " + Name + ", so skipping this row", e);
            }
          }
        }

        // Only the default sheet defines the Variant column's values.
        if (!isDefaultSheet)
        {
          return;
        }

        // Rebuild the variant column from the variants found on this sheet
        DataSourceColumn variantColumn = Columns["Variant"];
        if (variantColumn == null)
        {
          variantColumn = new DataSourceColumn() { Header = "Variant", SourceIndex = -1 };
          Columns["Variant"] = variantColumn;
        }
        variantColumn.UniqueValues.Clear();
        // Distinct keeps the order in which each variant was first seen.
        foreach (string variant in allVariants.Distinct())
        {
          variantColumn.UniqueValues.Add(variant);
        }
      }
    }
    #endregion Protected Methods
  }
}
