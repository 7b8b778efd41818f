using AutoMapper;
using DataAccess;
using Infrastructure;
using Infrastructure.Services.UnitOfWorks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace BackEnd.Tests
{
    /// <summary>
    /// An ApplicationDbContext over a private SQLite database in memory, its UnitOfWork and the
    /// project's mapper, as a caller builds them.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        public static readonly IMapper Mapper = new MapperConfiguration(x => x.AddProfile<MappingProfile>()).CreateMapper();

        private readonly SqliteConnection connection = new("DataSource=:memory:");

        public TestDb()
        {
            connection.Open();
            Db = NewContext();
            Db.Database.EnsureCreated();
            UnitOfWork = new UnitOfWork(Db);
        }

        public ApplicationDbContext Db { get; }
        public UnitOfWork UnitOfWork { get; }

        /// <summary>
        /// A second context over the same database, for reading back what was saved.
        /// </summary>
        public ApplicationDbContext NewContext()
        {
            return new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(connection).Options);
        }

        public void Dispose()
        {
            Db.Dispose();
            connection.Dispose();
        }
    }
}
