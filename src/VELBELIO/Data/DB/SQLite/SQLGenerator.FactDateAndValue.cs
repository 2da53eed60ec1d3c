using System;
using System . Collections . Generic;
using System . Linq;
using System . Text;
using System . Text . RegularExpressions;
using TaldaTor . Shared;
using TaldaTor . Shared . Interfaces;
using Newtonsoft . Json;
using VELBELIO . Data . DB;
using System . Collections;

namespace VELBELIO . Data . DB . SQLite
{
	public partial class SQLGenerator
	{
		/// <summary>
		/// Builds fact-date filter SQL; isFactShared is not read here.
		/// </summary>
		private string CreateFactDateSQL ( dynamic JSON, string baseFactSQL, string sqlCondition, string trailingFactSQL, bool isFactShared )
		{
			// All of this is used to determine what date we are going to search for.
			bool evaluateNegation = ( FilterCriteria ) JSON.Conditions == FilterCriteria . DoesNotExist || ( FilterCriteria ) JSON.Conditions == FilterCriteria . IsNotExact;
			IDate date = null;

			// Stays 0 when Value is absent or fails to parse, so the exact, before and after
			// comparisons then run against 0.
			int searchDate = 0;
			if ( IsPropertyExist ( JSON , "Value" ) )
				date = ValidateDate ( ( string ) JSON.Value );

			if ( date != null )
				searchDate = ( int ) SDNDate . Encode ( date . Year , date . Month , date . Day , date . Modifier );

			DateExtensions . EncodeDate ( ( Date ) date );

			StringBuilder builder = new StringBuilder ();

			builder . Append ( baseFactSQL + sqlCondition );
			switch ( ( FilterCriteria ) JSON.Conditions )
			{
				case FilterCriteria . NoDate:
					builder . Append ( " AND Fact.Date IS NULL" );
					break;
				case FilterCriteria . HasDate:
					builder . Append ( " AND Fact.Date IS NOT NULL" );
					break;
				case FilterCriteria . IsExact:
				case FilterCriteria . IsNotExact:
					// The condition tests equality; negation is applied only by the outer NOT IN
					// wrapper further down.
					builder . Append ( string . Format ( " AND Fact.Date IS NOT NULL AND CAST(Fact.Date AS INT)='{0}'" , searchDate ) );
					break;
				case FilterCriteria . IsBefore:
					builder . Append ( string . Format ( " AND CAST(Fact.Date AS INT)<'{0}'" , searchDate ) );
					break;
				case FilterCriteria . IsAfter:
					builder . Append ( string . Format ( " AND CAST(Fact.Date AS INT)>'{0}'" , searchDate ) );
					break;
				case FilterCriteria . Contains:
					// Single quotes are doubled so the value stays inside the SQL string literal;
					// LIKE wildcards in the value are not escaped.
					builder . Append ( string . Format ( " AND FORMAT_FACT_DATE_SIMPLE(Fact.Date) LIKE '%{0}%'" , Convert . ToString ( ( object ) JSON.Value ) . Replace ( "'" , "''" ) ) );
					break;
				case FilterCriteria . NotContains:
					builder . Append ( string . Format ( " AND FORMAT_FACT_DATE_SIMPLE(Fact.Date) NOT LIKE '%{0}%'" , Convert . ToString ( ( object ) JSON.Value ) . Replace ( "'" , "''" ) ) );
					break;
				// DoesNotExist falls through to here and throws, because the date switch has no
				// case for it.
				default:
					throw new Exception ();
			}
			if ( trailingFactSQL . Length > 0 )
				builder . Append ( trailingFactSQL );

			// The negated forms wrap the whole fact query in NOT IN, so the result is persons with
			// no matching fact; IsNotExact therefore shares the IsExact clause above.
			if ( evaluateNegation )
			{
				//construct a separate query based on the filters for Person, then the ids of persons found in the Fact query should be removed
				//from this list.
				builder = new StringBuilder ( string . Format ( "SELECT ID FROM Person WHERE ID NOT IN ({0})" , builder ) );
			}
			return builder . ToString ();
		}
	
		private string CreateFactValueSQL ( dynamic JSON, string baseFactSQL, string sqlCondition, string trailingFactSQL  )
		{
			// All of this is used to determine what text we are going to search for.
			bool evaluateNegation = ( FilterCriteria ) JSON.Conditions == FilterCriteria . DoesNotExist || ( FilterCriteria ) JSON.Conditions == FilterCriteria . IsNotExact;
			// The negation flag goes to GenerateSearchCondition as well as deciding the NOT IN
			// wrapper below.
			sqlCondition = sqlCondition + GenerateSearchCondition ( JSON , "Fact.Text" , evaluateNegation );

			StringBuilder builder = new StringBuilder ();
			builder . Append ( baseFactSQL + sqlCondition );

			if ( trailingFactSQL . Length > 0 )
				builder . Append ( trailingFactSQL );

			if ( evaluateNegation )
			{
				//construct a separate query based on the filters for Person, then the ids of persons found in the Fact query should be removed
				//from this list.
				builder = new StringBuilder ( string . Format ( "SELECT ID FROM Person WHERE ID NOT IN ({0})" , builder ) );
			}

			return builder . ToString();
		}

		/// <summary>
		/// Returns null when parsing throws DateParseException, and the caller then searches with a
		/// date of 0.
		/// </summary>
		private IDate ValidateDate ( string value )
		{
			IDate date = null;
			try
			{
				DateAuthority authority = new DateAuthority ();
				authority . ParseFailure += new EventHandler<DateParseEventArgs> ( authority_ParseFailure );
				date = authority . ParseDate ( value );
			}
			catch ( DateParseException )
			{
			}

			return date;
		}
	}
}
