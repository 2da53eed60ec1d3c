/*
 * Gathers shared helpers for the database layer. A fixed table of metadata singletons, indexed by
 * TableID values, lets GetTableName and GetTableID translate between numeric IDs and table names.
 * Row arrays convert to and from XML elements with one attribute per lowercased column name. Other
 * helpers pack dates into ints and escape characters above 255 as backslash-u sequences. The rest
 * caches strings per key, picks one by version threshold, decrypts stored values, and calls
 * maintenance routines in a helper assembly loaded by reflection from a folder chosen by process
 * bitness.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB
{
  public static class NextDbUtil
  {
    public static readonly NextDbChildRelationshipMetaData ChildRelationship = new NextDbChildRelationshipMetaData();

    public static readonly NextDbFactMetaData Fact = new NextDbFactMetaData();

    public static readonly NextDbFactTypeMetaData FactType = new NextDbFactTypeMetaData();

    public static readonly NextDbNoteMetaData Note = new NextDbNoteMetaData();

    public static readonly NextDbPersonMetaData Person = new NextDbPersonMetaData();

    public static readonly NextDbPlaceMetaData Place = new NextDbPlaceMetaData();

    public static readonly NextDbRelationshipMetaData Relationship = new NextDbRelationshipMetaData();

    public static readonly NextDbSettingMetaData Setting = new NextDbSettingMetaData();

    public static readonly NextDbTaskMetaData Task = new NextDbTaskMetaData();

    public static readonly NextDbMasterSourceMetaData MasterSource = new NextDbMasterSourceMetaData();

    public static readonly NextDbRepositoryMetaData Repository = new NextDbRepositoryMetaData();

    public static readonly NextDbMediaFileMetaData MediaFile = new NextDbMediaFileMetaData();

    public static readonly NextDbMediaLinkMetaData MediaLink = new NextDbMediaLinkMetaData();

    public static readonly NextDbSourceMetaData Source = new NextDbSourceMetaData();

    public static readonly NextDbSourceLinkMetaData SourceLink = new NextDbSourceLinkMetaData();

    public static readonly NextDbPersonGroupMetaData PersonGroup = new NextDbPersonGroupMetaData();

    public static readonly NextDbHistoryListMetaData HistoryList = new NextDbHistoryListMetaData();

    public static readonly NextDbPublicationMetaData Publication = new NextDbPublicationMetaData();

    internal static readonly NextDbDeletedMetaData Deleted = new NextDbDeletedMetaData();

    internal static readonly NextDbWebLinkMetaData WebLink = new NextDbWebLinkMetaData();

    public static readonly NextDbTagMetaData Tag = new NextDbTagMetaData();

    public static readonly NextDbTagLinkMetaData TagLink = new NextDbTagLinkMetaData();

    public static readonly NextDbPersonExternalMetaData PersonExternal = new NextDbPersonExternalMetaData();

    public static readonly NextDbDynamicFilterMetaData DynamicFilter = new NextDbDynamicFilterMetaData();

    public static readonly NextDbDynamicFilterItemMetaData DynamicFilterItem = new NextDbDynamicFilterItemMetaData();

    public static readonly NextDbMediaFileOriginalMetaData MediaFileOriginal = new NextDbMediaFileOriginalMetaData();

    public static readonly NextDbStickyNoteMetaData StickyNote = new NextDbStickyNoteMetaData();

    public static readonly NextDbContactMetaData Contact = new NextDbContactMetaData();

    public static readonly NextDbContactDetailMetaData ContactDetail = new NextDbContactDetailMetaData();

    public static readonly NextDbAWNodeMetaData AWNode = new NextDbAWNodeMetaData();

    public static readonly NextDbAWNodeMediaMetaData AWNodeMedia = new NextDbAWNodeMediaMetaData();

    public static readonly NextDbWatermarkMetaData Watermark = new NextDbWatermarkMetaData();

    public static readonly NextDbDnaMatchMetaData DnaMatch = new NextDbDnaMatchMetaData();

    /// <summary>
    /// Each position equals the matching TableID value, so DataObjects[(int)TableID.Person] is
    /// Person, and null marks an ID with no metadata here. Positions 40 and 41 have no enum name.
    /// </summary>
    public static readonly IDbDataObjectMetaData[] DataObjects =
    {
      null,
      NextDbUtil.ChildRelationship,
      NextDbUtil.Fact,
      NextDbUtil.FactType,
      NextDbUtil.Note,
      NextDbUtil.Person,
      NextDbUtil.Place,
      NextDbUtil.Relationship,
      NextDbUtil.Setting,
      NextDbUtil.Task,
      NextDbUtil.MasterSource,
      null,
      NextDbUtil.Repository,
      NextDbUtil.MediaFile,
      NextDbUtil.MediaLink,
      null,
      NextDbUtil.Source,
      NextDbUtil.SourceLink,
      null,
      null,
      null,
      NextDbUtil.Publication,
      NextDbUtil.HistoryList,
      NextDbUtil.Deleted,
      null,
      NextDbUtil.WebLink,
      NextDbUtil.Tag,
      NextDbUtil.TagLink,
      null,
      null,
      NextDbUtil.PersonExternal,
      null,
      null,
      NextDbUtil.DynamicFilter,
      NextDbUtil.DynamicFilterItem,
      NextDbUtil.Watermark,
      NextDbUtil.DnaMatch,
      null,
      NextDbUtil.MediaFileOriginal,
      NextDbUtil.StickyNote,
      NextDbUtil.Contact,
      NextDbUtil.ContactDetail,
      NextDbUtil.AWNode,
      NextDbUtil.AWNodeMedia
    };

    /// <summary>
    /// Throws on any null argument, so a missing value must be passed as an empty string rather
    /// than null.
    /// </summary>
    public static void AppendAttribute( XmlDocument doc, XmlNode node, string name, string value )
    {
      if( doc == null )
      {
        throw new NullReferenceException( "doc" );
      }
      if( node == null )
      {
        throw new NullReferenceException( "node" );
      }
      if( name == null )
      {
        throw new NullReferenceException( "name" );
      }
      if( value == null )
      {
        throw new NullReferenceException( "value" );
      }
      XmlAttribute xmlAttribute = doc.CreateAttribute( name );
      xmlAttribute.Value = value;
      node.Attributes.Append( xmlAttribute );
    }

    /// <summary>
    /// Builds a row array from one XML element, reading each column from the attribute named by its
    /// lowercased name; the table's column order gives the array's order.
    /// </summary>
    public static object[] GetObjectArray( DbTable table, XmlNode node )
    {
      if( table == null )
      {
        throw new NullReferenceException();
      }
      if( node == null )
      {
        throw new NullReferenceException();
      }
      object[] array = new object[ table.Columns.Length ];
      for( int i = 0; i < table.Columns.Length; i++ )
      {
        string name = table.Columns[ i ].Name.ToLower( NextDbUtil.CultureInfo );
        // An attribute missing from the node yields null here, and this line throws.
        string innerText = node.Attributes[ name ].Value;
        switch( table.Columns[ i ].Type )
        {
          case ColumnType.ctString:
            array[ i ] = innerText;
            break;
          case ColumnType.ctBoolean:
            // Only the exact text True gives true, which matches what bool.ToString writes in
            // GetNodeFromObjectArray; any other text, even lowercase, gives false.
            array[ i ] = (innerText.Equals( "True" ) ? true : false);
            break;
          case ColumnType.ctDatetime:
            // Parsed with the current culture, the same culture ToString used to write it, so a
            // file written under another culture may not read back.
            array[ i ] = Convert.ToDateTime( innerText );
            break;
          case ColumnType.ctText:
            array[ i ] = innerText;
            if( array[ i ] == null )
            {
              array[ i ] = "";
            }
            break;
          case ColumnType.ctInt32:
            array[ i ] = Convert.ToInt32( innerText );
            break;
          case ColumnType.ctBlob:
            array[ i ] = innerText;
            if( array[ i ] == null )
            {
              array[ i ] = "";
            }
            break;
          case ColumnType.ctByte:
            // Byte columns are never read back; they always come out null.
            array[ i ] = null;
            break;
          default:
            throw new NotImplementedException( "Unknown Column Type Parameter" );
        }
      }
      return array;
    }

    /// <summary>
    /// Writes one element named after the lowercased table name, with one attribute per column;
    /// data needs at least as many entries as the table has columns.
    /// </summary>
    public static XmlNode GetNodeFromObjectArray( XmlDocument doc, DbTable table, object[] data )
    {
      if( table == null )
      {
        throw new NullReferenceException( "table" );
      }
      if( doc == null )
      {
        throw new NullReferenceException( "doc" );
      }
      if( data == null )
      {
        throw new NullReferenceException( "data" );
      }
      XmlNode xmlNode = doc.CreateElement( table.TableName.ToLower( NextDbUtil.CultureInfo ) );
      for( int i = 0; i < table.Columns.Length; i++ )
      {
        string innerText = "";
        // Null values are written as empty strings, so null and empty cannot be told apart when
        // read back.
        if( data[ i ] != null )
        {
          innerText = data[ i ].ToString();
        }
        NextDbUtil.AppendAttribute( doc, xmlNode, table.Columns[ i ].Name.ToLower( NextDbUtil.CultureInfo ), innerText );
      }
      return xmlNode;
    }

    /// <summary>
    /// Lowercasing uses the calling thread's culture, so the same name lowercased under different
    /// cultures can differ.
    /// </summary>
    public static CultureInfo CultureInfo
    {
      get
      {
        return Thread.CurrentThread.CurrentCulture;
      }
    }

    /// <summary>
    /// The id must lie within DataObjects' bounds, 0 to 43, and an ID without metadata gives null.
    /// </summary>
    public static string GetTableName( int id )
    {
      if( DataObjects[ id ] != null )
      {
        return DataObjects[ id ].Table.TableName;
      }
      return null;
    }

    /// <summary>
    /// Returns the first index whose name matches exactly, case-sensitive, or -1 when none does.
    /// </summary>
    public static int GetTableID( string tableName )
    {
      int result = -1;
      for( int i = 0; i < DataObjects.Length; i++ )
      {
        if( DataObjects[ i ] != null && DataObjects[ i ].Table.TableName.Equals( tableName ) )
        {
          result = i;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Fixed epoch for the packed date format.
    /// </summary>
    private static DateTime start = new DateTime( 2000, 1, 1 );

    /// <summary>
    /// Packs whole days since the epoch into the high bits and minutes of the day into the low 12
    /// bits, dropping seconds. Example: two days after the epoch at 01:30 gives (2 &lt;&lt; 12) +
    /// 90 = 8282.
    /// </summary>
    public static int EncodeDateTime( DateTime dateTime )
    {
      TimeSpan timeSpan = new TimeSpan( dateTime.Ticks - NextDbUtil.start.Ticks );
      int days = timeSpan.Days;
      int minutes = dateTime.Hour * 60 + dateTime.Minute;
      return ( days << 12 ) + minutes;
    }

    public static DateTime DecodeDateTime( int encodedDateTime )
    {
      // The mask clears the low 12 bits, leaving the day count, while 4095 keeps the minutes. For
      // 8282 that is 2 days and 90 minutes, split into 1 hour and 30 minutes.
      int days = ( int )( ( encodedDateTime & 4294963200L ) >> 12 );
      int minutes = encodedDateTime & 4095;
      TimeSpan value = new TimeSpan( days, minutes / 60, minutes - minutes / 60 * 60, 0 );
      return NextDbUtil.start + value;
    }

    private static bool NeedsEscape( string str )
    {
      // The limit is character 255, so anything outside the first 256 code points needs escaping.
      char ch = Convert.ToChar( byte.MaxValue );
      foreach( char c in str )
      {
        if( c > ch )
        {
          return true;
        }
      }
      return false;
    }

    public static string Escape( string str )
    {
      if( !NextDbUtil.NeedsEscape( str ) )
      {
        return str;
      }
      StringBuilder stringBuilder = new StringBuilder( str.Length );
      for( int i = 0; i < str.Length; i++ )
      {
        int code = Convert.ToInt32( str[ i ] );
        if( code > 255 )
        {
          stringBuilder.Append( "\\u" );
          string hex = code.ToString( "x0000" );
          while( hex.Length < 4 )
          {
            hex = "0" + hex;
          }
          stringBuilder.Append( hex );
        }
        else
        {
          stringBuilder.Append( str[ i ] );
        }
      }
      return stringBuilder.ToString();
    }

    public static string Unescape( string str )
    {
      // Strings without a backslash-u sequence are returned unchanged, skipping the regex.
      if( string.IsNullOrEmpty( str ) || str.IndexOf( "\\u" ) == -1 )
      {
        return str;
      }
      // Each backslash followed by u and exactly four hex digits becomes the one character it
      // names; shorter sequences stay as text.
      return Regex.Replace( str, "\\\\u([0-9a-fA-F]{4})", new MatchEvaluator( NextDbUtil.UnicodeRestore ) );
    }

    private static string UnicodeRestore( Match m )
    {
      string result;
      try
      {
        result = ( ( char )int.Parse( m.Groups[ 1 ].Value, NumberStyles.HexNumber ) ).ToString();
      }
      catch
      {
        // If the code cannot be parsed, the matched text is kept.
        result = m.Value;
      }
      return result;
    }

    /// <summary>
    /// Per-key caches of eight entries, filled on first use by GetB and GetC.
    /// </summary>
    private static string[] sKey = new string[ 8 ];

    private static string[] pKey = new string[ 8 ];

    public enum TableID
    {
      Assertion,
      ChildRelationship,
      Fact,
      FactType,
      Note,
      Person,
      Place,
      Relationship,
      Setting,
      Task,
      MasterSource,
      Category,
      Repository,
      MediaFile,
      MediaLink,
      FileCategoryRel,
      Source,
      SourceLink,
      TaskCategory,
      TaskCategoryRel,
      History,
      Publication,
      HistoryList,
      Deleted,
      Cache,
      WebLink,
      Tag,
      TagLink,
      MediaFileBookmark,
      SettingURLBookmark,
      PersonExternal,
      ChangeMacroCommand,
      ChangeCommand,
      DynamicFilter,
      DynamicFilterItem,
      Watermark,
      DnaMatch,
      MediaFileOriginal = 38,
      StickyNote = 39,
      AWNode = 42,
      AWNodeMedia = 43,
      Last = 43,
      Media = MediaFile,
      ChangeLog = ChangeMacroCommand
    }

    public static string GetB( int nkey )
    {
      // A null or empty cache entry counts as not yet loaded, so an empty result is fetched again
      // on every call; nkey must be 0 to 7.
      if( string.IsNullOrEmpty( NextDbUtil.sKey[ nkey ] ) )
      {
        NextDbUtil.sKey[ nkey ] = NextDbUtilHelper.GetE( nkey );
      }
      return NextDbUtil.sKey[ nkey ];
    }

    public static string GetC( int nkey )
    {
      if( string.IsNullOrEmpty( NextDbUtil.pKey[ nkey ] ) )
      {
        NextDbUtil.pKey[ nkey ] = NextDbUtilHelper.GetF( nkey );
      }
      return NextDbUtil.pKey[ nkey ];
    }

    /// <summary>
    /// Gives the threshold version for keys 2 to 7 and null for any other key, including 1.
    /// </summary>
    public static int? GetVersionForB( int nkey )
    {
      int? result = null;
      switch( nkey )
      {
        case 2:
          result = new int?( 20110721 );
          break;
        case 3:
          result = new int?( 20130328 );
          break;
        case 4:
          result = new int?( 20160222 );
          break;
        case 5:
          result = new int?( 20160317 );
          break;
        case 6:
          result = new int?( 20160500 );
          break;
        case 7:
          result = new int?( 20160921 );
          break;
      }
      return result;
    }

    /// <summary>
    /// Picks the highest key whose threshold from GetVersionForB the version reaches. Any positive
    /// version below the lowest threshold gets key 1, and zero or less gets null. For example, a
    /// version between the thresholds of keys 4 and 5 returns GetB(4).
    /// </summary>
    public static string GetBForVersion( int version )
    {
      int? num = null;
      if( version >= 20160921 )
      {
        num = new int?( 7 );
      }
      else if( version >= 20160500 )
      {
        num = new int?( 6 );
      }
      else if( version >= 20160317 )
      {
        num = new int?( 5 );
      }
      else if( version >= 20160222 )
      {
        num = new int?( 4 );
      }
      else if( version >= 20130328 )
      {
        num = new int?( 3 );
      }
      else if( version >= 20110721 )
      {
        num = new int?( 2 );
      }
      else if( version > 0 )
      {
        num = new int?( 1 );
      }
      if( num != null )
      {
        return NextDbUtil.GetB( num.Value );
      }
      return null;
    }

    /// <summary>
    /// Loads the assembly at the path, finds the type and public method by name, and creates an
    /// instance through the parameterless constructor; a missing type makes the GetMethod call
    /// throw.
    /// </summary>
    private static void GetMethodInstance( string assmblyPath, string typeName, string methodName, out Type type, out MethodInfo methodInfo, out object typeInstance )
    {
      Assembly assembly = Assembly.LoadFrom( assmblyPath );

      type = assembly.GetType( typeName );
      methodInfo = type.GetMethod( methodName );
      typeInstance = Activator.CreateInstance( type );
    }

    public static bool FixFile( string filePath, string filePassword, int? fileVersion = null )
    {
      Type type;
      object obj;
      MethodInfo methodInfo;
      NextDbUtil.GetMethodInstance( NextDbUtil.sGetfAssemblyPath, "VELBELIO.Data.DB.Util.DbFixer", "FixFile", out type, out methodInfo, out obj );

      object[] array = new object[]
      {
        filePath,
        filePassword,
        fileVersion
      };
      // A result that is not a bool, including null, is reported as false; exceptions from the
      // invoked method reach the caller wrapped by reflection.
      bool? flag = methodInfo.Invoke( obj, array ) as bool?;
      if( flag == null )
      {
        return false;
      }
      return flag.Value;
    }

    public static bool CheckIntegrity( string filePath, string filePassword )
    {
      Type type;
      object obj;
      MethodInfo methodInfo;
      try
      {
        NextDbUtil.GetMethodInstance( NextDbUtil.sGetfAssemblyPath, "VELBELIO.Data.DB.Util.DbFixer", "CheckIntegrity", out type, out methodInfo, out obj );
      }
      catch
      {
        // A helper that cannot be loaded counts as a passed check; unlike FixFile, only the
        // loading step is guarded.
        return true;
      }
      object[] array = new object[]
      {
        filePath,
        filePassword
      };
      bool? flag = methodInfo.Invoke( obj, array ) as bool?;
      if( flag == null )
      {
        return false;
      }
      return flag.Value;
    }

    /// <summary>
    /// Returns null when the invoked method gives something other than a string.
    /// </summary>
    public static string GetF( int nkey )
    {
      Type type = Assembly.LoadFrom( NextDbUtil.sGetfAssemblyPath ).GetType( "VELBELIO.Data.DB.Util.Fantom" );
      return type.GetMethod( "GetFantomByID" ).Invoke( Activator.CreateInstance( type ), new object[]
      {
        nkey
      } ) as string;
    }

    public static string GetCollateSettingsForConnectionString()
    {
      return VELBELIO.Shared.Utils.GetCollateSettingsForConnectionString();
    }

    public static string PrepareDataSourceFilePath( string filePath )
    {
      return FileUtils.PrepareDataSourceFilePath( filePath );
    }

    public static string GetP( int nkey )
    {
      // Decrypts on first use and caches the result; a null cache entry is recomputed.
      return NextDbUtil.p[ nkey ] ?? ( NextDbUtil.p[ nkey ] = NextDbUtil.GetP2( NextDbUtil.enc[ nkey ] ) );
    }

    internal static string GetP2( string enc )
    {
      // A missing entry yields an empty string instead of throwing.
      if( enc == null )
      {
        return string.Empty;
      }
      // Decodes the Base64 text, decrypts it with Triple DES using the fixed key and IV and the
      // provider's default mode and padding, then reads the bytes as UTF-8.
      TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
      tripleDESCryptoServiceProvider.Key = NextDbUtil.key;
      tripleDESCryptoServiceProvider.IV = NextDbUtil.iv;
      ICryptoTransform cryptoTransform = tripleDESCryptoServiceProvider.CreateDecryptor();
      byte[] array = Convert.FromBase64String( enc );
      byte[] bytes = cryptoTransform.TransformFinalBlock( array, 0, array.Length );
      string @string = Encoding.UTF8.GetString( bytes );
      // Clear releases the provider's resources once the result is built.
      tripleDESCryptoServiceProvider.Clear();
      return @string;
    }

    /// <summary>
    /// Resolves the helper assembly next to the entry assembly, or under an Out folder of the
    /// working directory when there is no entry assembly, in an x64 or x86 subfolder matching the
    /// process.
    /// </summary>
    private static readonly string sGetfAssemblyPath = Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Path.Combine( Environment.CurrentDirectory, "Out" ) ), Environment.Is64BitProcess ? "x64" : "x86", "VELBELIO.Data.DB.Util.dll" );

    /// <summary>
    /// Indexed by the same key as GetP; entry 0 is null, so GetP(0) yields an empty string.
    /// </summary>
    private static string[] enc = new string[]
    {
      null,
      "ENCRYPTED_SECRET_PLACEHOLDER_1",
      "ENCRYPTED_SECRET_PLACEHOLDER_2",
      "ENCRYPTED_SECRET_PLACEHOLDER_3",
      "ENCRYPTED_SECRET_PLACEHOLDER_4",
      "ENCRYPTED_SECRET_PLACEHOLDER_5",
      "ENCRYPTED_SECRET_PLACEHOLDER_6"
    };

    private static string[] p = new string[ 6 ];

    private static readonly byte[] key = Encoding.ASCII.GetBytes( "KEY_PLACEHOLDER_24_BYTES" );

    private static readonly byte[] iv = Encoding.ASCII.GetBytes( "IV_PLACE" );
  }
}
