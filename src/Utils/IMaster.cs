namespace VALSANO.Utils
{
	public interface IMaster
	{
		void log(string str, string type = null);
		string getLog();
	}
}
