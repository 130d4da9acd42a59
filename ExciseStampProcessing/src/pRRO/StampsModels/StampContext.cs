/*
 * Entity Framework context over a SQLite file that records each stamp's receipt, its scans into
 * orders and its closings at payment. InitConnection must run first, because it stores the
 * database path in a static field that every constructor reads, and it creates the four tables
 * with raw SQL. The On* methods look up a stamp by its code, create the Stamp row if it is
 * missing, attach a new mark record and save. A receipt is recorded only once per stamp, while
 * scans and closings accumulate.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;

namespace pRRO.StampsModels
{
    public class StampContext : DbContext
    {
        public DbSet<Stamp> Stamps { get; set; }

        public DbSet<ScannedInOrderMark> ScannedInOrderMarks { get; set; }

        public DbSet<IncomingMark> IncomingMarks { get; set; }

        public DbSet<ClosedInOrderMark> ClosedInOrderMarks { get; set; }
        

        private static string dbFilename = "stamps.db";
        /// <summary>
        /// Set only by InitConnection, which must run before any context is constructed.
        /// </summary>
        private static string m_fullPathtoDb;

        /// <summary>
        /// The context owns the SQLite connection and disposes of it when the context itself is
        /// disposed.
        /// </summary>
        public StampContext():base(new SQLiteConnection(@"data source="+m_fullPathtoDb), true)
        {
        }
		/// <summary>
		/// Records a closing for each non-empty mark and saves after every mark, so an exception
		/// midway leaves the earlier marks stored. Example: for the marks A, empty, B, two
		/// ClosedInOrderMark rows are written in two saves.
		/// </summary>
		public async Task OnStampsPayment(IEnumerable<string> marks, string orderId, string orderNumber, string fn)
		{
			foreach (string mark in marks)
			{
				if (!string.IsNullOrEmpty(mark))
				{
					// Include loads the stamp's existing closings together with it, and the
					// branches below add to that list.
					Stamp stamp = this.Stamps.Include(s => s.ClosedInOrderMarks).FirstOrDefault(x => x.Id == mark);
					var closeInOrderMark = new ClosedInOrderMark
					{
						StampId = mark,
						WhenClosedInOrderDate = System.DateTime.Now,
						FiscalCashregisterNumber = fn,
						SyrveOrderId = orderId,
						SyrveOrderNumber = orderNumber
					};
					// Three cases: an unknown mark creates the Stamp with this closing; a loaded
					// list gets the closing appended; a null list is replaced by a new one that
					// holds it.
					if (stamp == null)
					{
						this.Stamps.Add(new Stamp
						{
							Id = mark,
							ClosedInOrderMarks = new List<ClosedInOrderMark> { closeInOrderMark }
						});
					}
					else if (stamp.ClosedInOrderMarks != null)
					{
						stamp.ClosedInOrderMarks.Add(closeInOrderMark);
					}
					else
					{
						stamp.ClosedInOrderMarks = new List<ClosedInOrderMark> { closeInOrderMark };
					}

					await this.SaveChangesAsync();
				}
			}
		}

		/// <summary>
		/// Single-mark form of OnStampsPayment. The mark is used as given rather than skipped when
		/// empty, and there is a single save.
		/// </summary>
		public async Task OnStampPayment(string mark, string orderId, string orderNumber, string fn)
        {
            Stamp stamp = this.Stamps.Find(mark);
            var closeInOrderMark = new ClosedInOrderMark
            {
                StampId= mark,
                WhenClosedInOrderDate = System.DateTime.Now,
                FiscalCashregisterNumber = fn,
                SyrveOrderId = orderId,
                SyrveOrderNumber = orderNumber
            };
			// Find loads no related rows here, so ClosedInOrderMarks is null unless this context
			// already loaded them. Either branch inserts the new closing as a row.
			if (stamp == null)
			{
				this.Stamps.Add(new Stamp
				{
					Id = mark,
					ClosedInOrderMarks = new List<ClosedInOrderMark> { closeInOrderMark }
				});
			}
			else if (stamp.ClosedInOrderMarks != null)
			{			
				stamp.ClosedInOrderMarks.Add(closeInOrderMark);
			}
			else
			{
				stamp.ClosedInOrderMarks = new List<ClosedInOrderMark> { closeInOrderMark };
			}

			await this.SaveChangesAsync();
        }

        /// <summary>
        /// Adds a scan record to the stamp's order scans and creates the Stamp if the code is new.
        /// Scans accumulate, so scanning the same mark twice stores two rows.
        /// </summary>
        public async Task OnStampScannedInOrder(string mark, string orderId, string orderNumber)
        {
            Stamp stamp = this.Stamps.Find(mark);
            var scannedInOrder = new ScannedInOrderMark
            {
                StampId= mark,
                SyrveOrderId = orderId,
                SyrveOrderNumber = orderNumber,
                WhenScannedInOrderDate = System.DateTime.Now
            };
            if (stamp == null)
            {
                this.Stamps.Add(new Stamp
                {
                    Id = mark,
                    ScannedInOrderMarks = new List<ScannedInOrderMark> { scannedInOrder }
                });
            }
            else if (stamp.ScannedInOrderMarks != null)
            {
                stamp.ScannedInOrderMarks.Add(scannedInOrder);
            }
            else
            {

                stamp.ScannedInOrderMarks = new List<ScannedInOrderMark> { scannedInOrder };
            }
            await this.SaveChangesAsync();
        }

        /// <summary>
        /// Records the receipt of a stamp once. A new code gets a Stamp with an IncomingMark, an
        /// existing stamp without one gets it added, and a stamp already received is left as it is
        /// without saving.
        /// </summary>
        public async Task OnStampScannedInDocument(string mark, DocumentType documentType, string invoiceNumber = null)
        {
            Stamp stamp = this.Stamps.Include(s => s.IncomingMark).FirstOrDefault(x => x.Id == mark);
            if (stamp == null)
            {
                this.Stamps.Add(new Stamp
                {
                    Id = mark,
                    IncomingMark = new IncomingMark
                    {
                        IncomingDate = System.DateTime.Now,
                        StampId = mark,
                        InvoiceNumber = invoiceNumber,
                    }
                });
                await this.SaveChangesAsync();
            }
            else
            {
                if (stamp.IncomingMark != null)
                {
                    return;    // mark has been already registered
                }
                else
                {
                    stamp.IncomingMark = new IncomingMark
                    {
                        IncomingDate = System.DateTime.Now,
                        StampId = mark,
                        InvoiceNumber = invoiceNumber
                    };
                    await this.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Same as the other overload, but it also stores the barcode. The barcode is set only when
        /// the Stamp row is created here, not on an existing stamp.
        /// </summary>
        public async Task OnStampScannedInDocument(string mark, DocumentType documentType, string barcode, string invoiceNumber)
        {
            Stamp stamp = this.Stamps.Include(s => s.IncomingMark).FirstOrDefault(x => x.Id == mark);
            if (stamp == null)
            {
                this.Stamps.Add(new Stamp
                {
					Id = mark,
					Barcode = barcode,
                    IncomingMark = new IncomingMark
                    {
                        IncomingDate = System.DateTime.Now,
                        StampId = mark,
                        InvoiceNumber = invoiceNumber,
                    }
                });
                await this.SaveChangesAsync();
            }
            else
            {
                if (stamp.IncomingMark != null)
                {
                    return;    // mark has been already registered
                }
                else
                {
                    stamp.IncomingMark = new IncomingMark
                    {
                        IncomingDate = System.DateTime.Now,
                        StampId = mark,
                        InvoiceNumber = invoiceNumber
                    };
                    await this.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Stores the database path for the constructor and makes sure the schema exists. Repeated
        /// calls leave existing tables and data in place, since every CREATE uses IF NOT EXISTS.
        /// </summary>
        public static void InitConnection(string pathToStampsFolder, string uid, string orgName, int crmid)
        {
            // The database file stamps.db lives in the given folder, and SQLite creates it on the
            // first open if it is absent.
            string filePath = Path.Combine(pathToStampsFolder, dbFilename);
            m_fullPathtoDb = filePath;
            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + filePath + "; Version=3;"))
            {
                // The schema is written by hand to match the entity classes. A new entity property
                // needs a matching column here and an ALTER below for files that already exist.
                string createTableStamps = "CREATE TABLE IF NOT EXISTS \"Stamps\" (" +
                "\t\"Id\"\tTEXT, \"Barcode\" TEXT, " +
                "\tPRIMARY KEY(\"Id\"));";

                string createTableScannedInOrderMarks = "CREATE TABLE IF NOT EXISTS \"ScannedInOrderMarks\" (" +
                "\t\"Id\"\tINTEGER," +
                "\t\"WhenScannedInOrderDate\"\tTEXT," +
                "\t\"StampId\"\tTEXT, \"SyrveOrderNumber\" TEXT, \"SyrveOrderId\" TEXT, \"DishName\" TEXT, " +
                "\tFOREIGN KEY(\"StampId\") REFERENCES \"Stamps\"(\"Id\")," +
                "\tPRIMARY KEY(\"Id\" AUTOINCREMENT));";

				// IncomingMarks uses StampId as its primary key, which enforces one receipt record
				// per stamp.
				string createTableIncomingMarks = "CREATE TABLE IF NOT EXISTS \"IncomingMarks\" (" +
				"\t\"StampId\"\tTEXT," +
				"\t\"IncomingDate\"\tTEXT, \"InvoiceNumber\" TEXT, " +
				"\tFOREIGN KEY(\"StampId\") REFERENCES \"Stamps\"(\"Id\")," +
				"\tPRIMARY KEY(\"StampId\"));";

				string createTableClosedInOrderMarks = "CREATE TABLE IF NOT EXISTS \"ClosedInOrderMarks\" (" +
                 "\t\"Id\"\tINTEGER," +
                 "\t\"WhenClosedInOrderDate\"\tTEXT," +
                 "\t\"StampId\"\tTEXT, \"SyrveOrderNumber\" TEXT, \"SyrveOrderId\" TEXT, \"FiscalCashregisterNumber\" TEXT, \"DishName\" TEXT, " +
                 "\tFOREIGN KEY(\"StampId\") REFERENCES \"Stamps\"(\"Id\")," +
                 "\tPRIMARY KEY(\"Id\" AUTOINCREMENT));";

                m_dbConnection.Open();
                new SQLiteCommand(createTableStamps, m_dbConnection).ExecuteNonQuery();
                new SQLiteCommand(createTableScannedInOrderMarks, m_dbConnection).ExecuteNonQuery();
                new SQLiteCommand(createTableIncomingMarks, m_dbConnection).ExecuteNonQuery();
                new SQLiteCommand(createTableClosedInOrderMarks, m_dbConnection).ExecuteNonQuery();

				// Adds the InvoiceNumber and Barcode columns to tables that lack them, because
				// CREATE IF NOT EXISTS does not change an existing table. When a column already
				// exists, SQLite raises an error, which the empty catch discards.
				try
				{
					new SQLiteCommand("ALTER TABLE IncomingMarks ADD COLUMN InvoiceNumber TEXT", m_dbConnection).ExecuteNonQuery();
				}
				catch { }
				try
				{
					new SQLiteCommand("ALTER TABLE Stamps ADD COLUMN Barcode TEXT", m_dbConnection).ExecuteNonQuery();
				}
				catch { }

				m_dbConnection.Close();

            }
        }

        /// <summary>
        /// Initializer that recreates the database when the model changes. It seeds four stamps and
        /// gives the first of them a receipt and an order scan.
        /// </summary>
        public class StampDBInitializer : DropCreateDatabaseIfModelChanges<StampContext>
        {
            protected override void Seed(StampContext db)
            {
                Stamp stamp = db.Stamps.	Add(new Stamp { Id = "JJH123456" });
                db.Stamps.Add(new Stamp { Id = "WWW123456" });
                db.Stamps.Add(new Stamp { Id = "QQH123456" });
                db.Stamps.Add(new Stamp { Id = "LLH123456" });
                db.SaveChanges();

                db.IncomingMarks.Add(new IncomingMark { StampId = stamp.Id, IncomingDate = System.DateTime.Now });
                db.ScannedInOrderMarks.Add(new ScannedInOrderMark { WhenScannedInOrderDate = System.DateTime.Now, Stamp = stamp });
                db.SaveChanges();


                base.Seed(db);
            }
        }
    }
}
