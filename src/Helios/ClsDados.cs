/*
 * Shares one instance through getInstancia. Each getConexao call builds a new, unopened
 * OleDbConnection from the configured "AccessConnectionString".
 */
using System.Configuration;
using System.Data.OleDb;

namespace Helios
{
    internal class ClsDados
    {
        private ClsDados()
        { }
        private static readonly ClsDados instanciaAccess = new ClsDados();

        public static ClsDados getInstancia()
        {
            return instanciaAccess;
        }

        public OleDbConnection getConexao()
        {
            return new OleDbConnection(ConfigurationManager.ConnectionStrings["AccessConnectionString"].ToString());
        }


    }
}
