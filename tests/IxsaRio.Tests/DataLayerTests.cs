/*
 * Tests the data layer against a SQLite file of its own for each test class instance. Open creates
 * the schema and adds columns, and a test reopens the database between steps, so each assertion
 * reads what was saved rather than entities still tracked in memory. Dispose clears the SQLite
 * connection pools so that no pooled connection keeps the file open. The tests cover initial data,
 * numbering of customer and vendor codes, soft deletion through a query filter, nulling of
 * references when a row is deleted, and where the parameterless context puts its database.
 */
using IxsaRio.Core.Models;
using IxsaRio.Data;
using Microsoft.EntityFrameworkCore;

namespace IxsaRio.Tests;

public class DataLayerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so every test gets a fresh database under
    /// TestEnvironment.DataHome.
    /// </summary>
    private readonly string _file = Path.Combine(TestEnvironment.DataHome, $"{Guid.NewGuid():N}.db");

    // Creates the schema the way App.OnStartup does.
    private IxsaRioDbContext Open()
    {
        var db = new IxsaRioDbContext(new DbContextOptionsBuilder<IxsaRioDbContext>()
            .UseSqlite($"Data Source={_file}").Options);
        db.Database.EnsureCreated();
        DbInitializer.EnsureColumnsExist(db);
        return db;
    }

    public void Dispose() => Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

    [Fact]
    public void NewDatabaseHoldsUnitsAndTheSeededAdminHashVerifies()
    {
        using (var db = Open())
        {
            db.Users.Add(new User { Username = "admin", PasswordHash = BCrypt.Net.BCrypt.HashPassword("admin"), DisplayName = "Administrator", Role = "Admin", IsActive = true });
            db.SaveChanges();
        }
        // Opening again runs EnsureCreated and EnsureColumnsExist on the existing file, and the
        // user saved above must still be there afterwards.
        using var again = Open();
        var admin = again.Users.Single(u => u.Username == "admin" && u.IsActive);
        // The stored hash must verify the right password and reject a wrong one.
        Assert.True(BCrypt.Net.BCrypt.Verify("admin", admin.PasswordHash));
        Assert.False(BCrypt.Net.BCrypt.Verify("wrong", admin.PasswordHash));
        // The test never adds a unit, so a PCS unit has to come from creating the schema or from
        // DbInitializer.
        Assert.Contains(again.Units, u => u.ShortName == "PCS");
    }

    [Fact]
    public void PartyCodesStartAtTheirBaseAndFollowTheHighestNumber()
    {
        using var db = Open();
        // On empty tables customer codes start at 1001 and vendor codes at 2001.
        Assert.Equal("1001", DbInitializer.NextCustomerCode(db));
        Assert.Equal("2001", DbInitializer.NextVendorCode(db));

        // The non-numeric codes X9 and ?? and a customer with no code are expected to be skipped
        // when the highest number is found.
        db.Customers.AddRange(new Customer { Name = "A", CustomerCode = "1001" }, new Customer { Name = "B", CustomerCode = "1007" },
            new Customer { Name = "C", CustomerCode = "X9" }, new Customer { Name = "D" });
        db.Vendors.AddRange(new Vendor { Name = "V", VendorCode = "2004" }, new Vendor { Name = "W", VendorCode = "??" });
        db.SaveChanges();

        // The highest numeric customer code is 1007, so the next is 1008; the highest vendor code
        // is 2004, so the next is 2005.
        Assert.Equal("1008", DbInitializer.NextCustomerCode(db));
        Assert.Equal("2005", DbInitializer.NextVendorCode(db));
    }

    [Fact]
    public void PurchaseKeepsItsDefaultsAndDropsOutOnceMarkedDeleted()
    {
        int id;
        using (var db = Open())
        {
            var vendor = new Vendor { Name = "Vendor" };
            db.Vendors.Add(vendor);
            db.SaveChanges();
            // Set as PurchaseListView sets a new bill: no type and no status.
            var bill = new PurchaseInvoice { InvoiceNumber = "YB/P/2025-26/0001", VendorId = vendor.Id, InvoiceDate = DateTime.Today, FinancialYear = "2025-26", CreatedBy = "admin" };
            bill.Items.Add(new PurchaseInvoiceItem { ProductName = "Pen", Quantity = 2, Rate = 10, TotalAmount = 20 });
            // The chained assignment sets BalanceDue and then GrandTotal to 20.
            bill.GrandTotal = bill.BalanceDue = 20;
            db.PurchaseInvoices.Add(bill);
            db.SaveChanges();
            id = bill.Id;
        }
        using (var db = Open())
        {
            var bill = db.PurchaseInvoices.Include(p => p.Vendor).Single();
            // The bill never set a type or a status, so Purchase and Unpaid must come from
            // defaults that survive the save.
            Assert.Equal(("Purchase", "Unpaid"), (bill.InvoiceType, bill.PaymentStatus));
            // The defaults must also hold in a query: the bill is dated today, is of type Purchase
            // and still has 20 due.
            Assert.Equal(1, db.PurchaseInvoices.Count(p => p.InvoiceDate >= DateTime.Today && p.InvoiceType == "Purchase" && p.BalanceDue > 0));
            bill.IsDeleted = true;
            db.SaveChanges();
        }
        using (var db = Open())
        {
            // After IsDeleted is saved, a plain query, even with the vendor included, no longer
            // returns the bill.
            Assert.Empty(db.PurchaseInvoices.Include(p => p.Vendor).ToList());
            // IgnoreQueryFilters still finds the row with the same Id, so deletion set a flag and
            // kept the row.
            Assert.Equal(id, db.PurchaseInvoices.IgnoreQueryFilters().Single().Id);
        }
    }

    [Fact]
    public void DeletingASlabOrAnHsnCodeUnlinksWhatUsesIt()
    {
        using (var db = Open())
        {
            // The slab is saved first so that its Id exists before the HSN code and the product
            // refer to it.
            var slab = new GSTSlab { Name = "GST 18%", Rate = 18, IsActive = true };
            db.GSTSlabs.Add(slab);
            db.SaveChanges();
            var hsn = new HSNCode { Code = "9608", Description = "Pens", GSTSlabId = slab.Id };
            // The HSN code is inserted through the product's navigation property, in the same save
            // as the product.
            db.Products.Add(new Product { Name = "Pen", GSTSlabId = slab.Id, HSNCode = hsn });
            db.SaveChanges();
        }
        using (var db = Open())
        {
            // This context loads neither products nor HSN codes, so EF cannot null their
            // references here: the database itself has to clear both.
            db.GSTSlabs.Remove(db.GSTSlabs.Single());
            db.SaveChanges();
        }
        using (var db = Open())
        {
            Assert.Null(db.Products.Single(p => p.Name == "Pen").GSTSlabId);
            Assert.Null(db.HSNCodes.Single(h => h.Code == "9608").GSTSlabId);
        }
        using (var db = Open())
        {
            // As GSTManagerView.OnDeleteHSN deletes a code, with its products not loaded.
            db.HSNCodes.Remove(db.HSNCodes.Single());
            db.SaveChanges();
        }
        using (var db = Open())
            Assert.Null(db.Products.Single(p => p.Name == "Pen").HSNCodeId);
    }

    [Fact]
    public void ParameterlessContextOpensTheDatabaseFileUnderLocalAppData()
    {
        // The options are built from GetConnectionString as a registered context's would be, and
        // the setting is stored through them.
        var options = new DbContextOptionsBuilder<IxsaRioDbContext>().UseSqlite(DbInitializer.GetConnectionString()).Options;
        using (var registered = new IxsaRioDbContext(options))
        {
            registered.Database.EnsureCreated();
            registered.AppSettings.Add(new AppSetting { Key = "DefaultInvoiceTemplate", Value = "BoxedInvoice" });
            registered.SaveChanges();
        }
        // The parameterless context has to reach the same file, which it proves by reading back
        // the setting stored above.
        using var own = new IxsaRioDbContext();
        // The database path has to lie under TestEnvironment.DataHome, the folder the other tests
        // use too.
        Assert.StartsWith(TestEnvironment.DataHome, DbInitializer.GetDbPath());
        Assert.Equal("BoxedInvoice", own.AppSettings.Single(s => s.Key == "DefaultInvoiceTemplate").Value);
    }
}
