using System.Data.Sql;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ComponentAce.Compression.Libs.zlib;
using System.IO;

namespace ComponentAce.Compression.Libs.zlib
{
	/// <summary>
	/// SQL Server CLR procedures: read one column of the row whose IDField equals ID, run it
	/// through zlib, and write the result into another column of that same row.
	/// </summary>
	public class StoredProcedures
	{
		// converts a string to a byte[]
		private static byte[] StringToByteArray(string str)
		{ 
			// Encoding.Default is the server's ANSI code page; ByteArrayToString must use the same
			// encoding so the bytes round-trip into the text column.
			return Encoding.Default.GetBytes(str);
		}
		private static string ByteArrayToString(byte[] arr,long len)
        {
            // Only the first len bytes are decoded; the buffer may be larger than what was written
            // to it.
            return Encoding.Default.GetString (arr, 0, (int)len);
        }
		
		// quotes a (possibly multi-part) object or column name as delimited identifiers
		private static string QuoteIdentifier(string name)
		{
			// Splitting on '.' treats every dot as a separator, even one inside brackets, so
			// "[a.b]" becomes two parts.
			string[] parts = name.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				// A part already wrapped in brackets is unwrapped first and its doubled "]]"
				// undone, so "[a]" and "a" both end up as "[a]" instead of being bracketed twice.
				if (part.Length >= 2 && part[0] == '[' && part[part.Length - 1] == ']')
				{
					part = part.Substring(1, part.Length - 2).Replace("]]", "]");
				}
				parts[i] = "[" + part.Replace("]", "]]") + "]";
			}
			return string.Join(".", parts);
		}
		
#region Stream manipulation methods
		// copies the input stream to the output stream and flushes
		public static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer= new byte[2000];
			int len;
			// Read returning 0 signals end of stream; a short read still writes only the len bytes
			// actually filled.
			while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, len);
			}
			output.Flush();
		}
		
		// copies the buffer to the output stream and flushes
		public static void CopyStreamMem(byte[] buffer, Stream output)
		{
			int len = buffer.GetLength(0);
			output.Write(buffer, 0, len);
			output.Flush();
		}
#endregion
		
	#region Stored Procs
		// compresses a NTEXT 
		[Microsoft.SqlServer.Server.SqlProcedure]
		public static void ZLIBDeflate (string Table,string FieldFrom,string FieldTo, string IDField,long ID)
		{
			// begins the code
			string s = "";
			string fromS = "" ;
			
			// connects to the db to fetch back the value for conversion
            SqlConnection conn = new SqlConnection("context connection = true");
            conn.Open();
            
            // ID is a long, so appending it as text cannot alter the statement; names are
            // bracket-quoted.
            using (SqlCommand command = new SqlCommand("SELECT TOP 1 " + QuoteIdentifier(FieldFrom) + " FROM " + QuoteIdentifier(Table) + " where " + QuoteIdentifier(IDField) + "=" + ID.ToString() , conn))
            using (SqlDataReader reader = command.ExecuteReader()) 
            { 
                // If several rows match, the last value read wins; if none match, fromS stays
                // empty and empty input is processed.
                while (reader.Read()) 
                { 
            		// assigns the value
                    fromS = reader.GetString (0); 
                } 
            }
			
			ZOutputStream s1 = new ZOutputStream(JZlib.Z_BEST_COMPRESSION);
			try
            {
                CopyStreamMem(StringToByteArray(fromS), s1 );
                // TotalOut bounds the decode so only the bytes zlib produced are read from buf.
                s = ByteArrayToString(s1.buf, s1.TotalOut);
            }
            finally { s1.Close();  }
			
			// commit the compressed result to the database
			SqlCommand update = conn.CreateCommand();
			update.CommandText = "update " + QuoteIdentifier(Table) + " set " + QuoteIdentifier(FieldTo) + "=@value where " + QuoteIdentifier(IDField) + "=" + ID.ToString() ;
			update.Parameters.AddWithValue("@value", s);
			update.ExecuteNonQuery();
		}
			
		// decompresses a NTEXT 
		[Microsoft.SqlServer.Server.SqlProcedure]
		public static void ZLIBInflate (string Table,string FieldFrom,string FieldTo, string IDField,long ID)
		{
			// begins the code
			string s = "";
			string fromS ="" ;
			
			// connects to the db to fetch back the value for conversion
            SqlConnection conn = new SqlConnection("context connection = true");
            conn.Open();
            
            using (SqlCommand command = new SqlCommand("SELECT TOP 1 " + QuoteIdentifier(FieldFrom) + " FROM " + QuoteIdentifier(Table) + " where " + QuoteIdentifier(IDField) + "=" + ID.ToString() , conn))
            using (SqlDataReader reader = command.ExecuteReader()) 
            { 
                while (reader.Read()) 
                { 
            		// assigns the value
                    fromS = reader.GetString (0); 
                } 
            }
			
			// With no level argument the stream inflates instead of deflating.
			ZOutputStream s1 = new ZOutputStream();
			try
            {
                CopyStreamMem(StringToByteArray(fromS), s1);
                s = ByteArrayToString(s1.buf, s1.TotalOut);
            }
            finally { s1.Close();  }
			
			// commit the uncompressed result to the database
			SqlCommand update = conn.CreateCommand();
			update.CommandText = "update " + QuoteIdentifier(Table) + " set " + QuoteIdentifier(FieldTo) + "=@value where " + QuoteIdentifier(IDField) + "=" + ID.ToString() ;
			update.Parameters.AddWithValue("@value", s);
			update.ExecuteNonQuery();
		}
	#endregion
		
	}
}
