using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;

namespace CalraLix
{
    /// <summary>
    /// One row per project; LastSync is the server time of the last finished sync and Skip the
    /// offset an unfinished sync resumes at.
    /// </summary>
    public class Project
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public DateTime? LastSync { get; set; }
        public int? Skip { get; set; }
    }

    /// <summary>
    /// The local SQLite database. The schema is created by aur.sql and upgraded by
    /// App.InitializeDB, so Entity Framework never creates or checks it.
    /// </summary>
    public class AURContext : DbContext
    {
        static AURContext()
        {
            Database.SetInitializer<AURContext>(null);
        }

        public AURContext() : base(new SQLiteConnection(App.ConnectionString), true)
        {
        }

        public DbSet<Patient> Patients { get; set; }
        public DbSet<Note> Notes { get; set; }
        public DbSet<AUR> AURs { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Project> Projects { get; set; }
        public DbSet<SystemInfo> SystemInfo { get; set; }
        public DbSet<Location> Locations { get; set; }
        public DbSet<Reason> Reasons { get; set; }
        public DbSet<FollowUpAction> FollowUpActions { get; set; }
        public DbSet<InPatientStatus> InPatientStatuses { get; set; }
        public DbSet<Practice> Practices { get; set; }
        public DbSet<Value> Value { get; set; }
        public DbSet<Report> Report { get; set; }
        public DbSet<SyncPatient> SyncPatients { get; set; }
        public DbSet<AURLocationHistory> AURLocationHistories { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Entity<Location>().Map(m => { m.MapInheritedProperties(); m.ToTable("Location"); });
            modelBuilder.Entity<Purpose>().Map(m => { m.MapInheritedProperties(); m.ToTable("Purpose"); });
            modelBuilder.Entity<Reason>().Map(m => { m.MapInheritedProperties(); m.ToTable("Reason"); });
            modelBuilder.Entity<FollowUpAction>().Map(m => { m.MapInheritedProperties(); m.ToTable("FollowUpAction"); });
            modelBuilder.Entity<InPatientStatus>().Map(m => { m.MapInheritedProperties(); m.ToTable("InPatientStatus"); });
        }

        /// <summary>
        /// Empties the named table.
        /// </summary>
        public void TruncateTable(string table)
        {
            Database.ExecuteSqlCommand("DELETE FROM " + table);
        }
    }
}
