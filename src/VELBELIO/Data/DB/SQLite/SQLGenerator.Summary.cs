namespace VELBELIO.Data.DB.SQLite
{
	/// <summary>
	/// Генератор SQL запросов
	/// </summary>
	public partial class SQLGenerator
	{
	}
}
