/*
 * Sets up the database and hands out sequential numeric customer and vendor codes. Initialize
 * applies migrations. EnsureColumnsExist then adds the code and contact columns with raw SQL, so
 * it must run after the tables exist. NextCustomerCode and NextVendorCode read the stored codes
 * into memory and return one above the largest. GetConnectionString builds on GetDbPath, which
 * creates the data folder first.
 */
using Microsoft.EntityFrameworkCore;
using IxsaRio.Core.Models;

namespace IxsaRio.Data;

public static class DbInitializer
{
    /// <summary>
    /// Applies any pending EF Core migrations, creating the database if it does not exist.
    /// </summary>
    public static void Initialize(IxsaRioDbContext context)
    {
        context.Database.Migrate();
    }

    /// <summary>
    /// Safely adds new columns using direct SQL, ignoring errors if the column already exists.
    /// </summary>
    public static void EnsureColumnsExist(IxsaRioDbContext context)
    {
        void TryAdd(string sql)
        {
            // Every failure is swallowed, including a column that already exists, so the method
            // can run on each start.
            try { context.Database.ExecuteSqlRaw(sql); } catch { }
        }

        TryAdd("ALTER TABLE Customers ADD COLUMN CustomerCode  TEXT NULL");
        TryAdd("ALTER TABLE Customers ADD COLUMN CompanyName   TEXT NULL");
        TryAdd("ALTER TABLE Customers ADD COLUMN ContactPerson TEXT NULL");
        TryAdd("ALTER TABLE Vendors ADD COLUMN VendorCode    TEXT NULL");
        TryAdd("ALTER TABLE Vendors ADD COLUMN CompanyName   TEXT NULL");
        TryAdd("ALTER TABLE Vendors ADD COLUMN ContactPerson TEXT NULL");
    }

    public static string NextCustomerCode(IxsaRioDbContext context)
    {
        // Codes that don't parse count as 0. With no stored codes the maximum is 1000, so the
        // first code is "1001".
        var max = context.Customers
            .Where(c => c.CustomerCode != null)
            .Select(c => c.CustomerCode!)
            .AsEnumerable()
            .Select(code => int.TryParse(code, out var n) ? n : 0)
            .DefaultIfEmpty(1000)
            .Max();
        return (max + 1).ToString();
    }

    public static string NextVendorCode(IxsaRioDbContext context)
    {
        var max = context.Vendors
            .Where(v => v.VendorCode != null)
            .Select(v => v.VendorCode!)
            .AsEnumerable()
            .Select(code => int.TryParse(code, out var n) ? n : 2000)
            .DefaultIfEmpty(2000)
            .Max();
        return (max + 1).ToString();
    }

    /// <summary>
    /// Returns the full path to the SQLite database file.
    /// </summary>
    public static string GetDbPath()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "IxsaRio", "Data");
        // Creating the folder up front means the returned path can be opened even on first run.
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "IxsaRio.db");
    }

    public static string GetConnectionString() =>
        $"Data Source={GetDbPath()}";
}
