using Microsoft.EntityFrameworkCore;
using IxsaRio.Core.Models;

namespace IxsaRio.Data;

public class IxsaRioDbContext : DbContext
{
    /// <summary>
    /// Used by the screens that create their own context; it opens the same SQLite file as the
    /// registered one.
    /// </summary>
    public IxsaRioDbContext() { }

    public IxsaRioDbContext(DbContextOptions<IxsaRioDbContext> options) : base(options) { }

    public DbSet<User> Users => Set<User>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Vendor> Vendors => Set<Vendor>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<GSTSlab> GSTSlabs => Set<GSTSlab>();
    public DbSet<HSNCode> HSNCodes => Set<HSNCode>();
    public DbSet<UnitOfMeasurement> Units => Set<UnitOfMeasurement>();
    public DbSet<SalesInvoice> SalesInvoices => Set<SalesInvoice>();
    public DbSet<SalesInvoiceItem> SalesInvoiceItems => Set<SalesInvoiceItem>();
    public DbSet<PurchaseInvoice> PurchaseInvoices => Set<PurchaseInvoice>();
    public DbSet<PurchaseInvoiceItem> PurchaseInvoiceItems => Set<PurchaseInvoiceItem>();
    public DbSet<PaymentIn> PaymentsIn => Set<PaymentIn>();
    public DbSet<PaymentOut> PaymentsOut => Set<PaymentOut>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<FinancialYear> FinancialYears => Set<FinancialYear>();
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (!optionsBuilder.IsConfigured)
            optionsBuilder.UseSqlite(DbInitializer.GetConnectionString());
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Raw SQL in DbInitializer names these tables.
        modelBuilder.Entity<Customer>().ToTable("Customers");
        modelBuilder.Entity<Vendor>().ToTable("Vendors");

        // Deleted documents keep their rows so their numbers stay in use, but drop out of every
        // query.
        modelBuilder.Entity<PurchaseInvoice>().HasQueryFilter(p => !p.IsDeleted);
        modelBuilder.Entity<SalesInvoice>().HasQueryFilter(s => !s.IsDeleted);

        // Deleting a slab unlinks the products and HSN codes that use it; deleting an HSN code
        // unlinks its products.
        modelBuilder.Entity<Product>().HasOne(p => p.GSTSlab).WithMany().HasForeignKey(p => p.GSTSlabId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<HSNCode>().HasOne(h => h.GSTSlab).WithMany().HasForeignKey(h => h.GSTSlabId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<Product>().HasOne(p => p.HSNCode).WithMany().HasForeignKey(p => p.HSNCodeId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<Product>().HasOne(p => p.Category).WithMany(c => c.Products).HasForeignKey(p => p.CategoryId);
        modelBuilder.Entity<Category>().HasOne(c => c.ParentCategory).WithMany().HasForeignKey(c => c.ParentCategoryId);

        modelBuilder.Entity<PaymentIn>().HasOne(p => p.SalesInvoice).WithMany().HasForeignKey(p => p.SalesInvoiceId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<PaymentOut>().HasOne(p => p.PurchaseInvoice).WithMany().HasForeignKey(p => p.PurchaseInvoiceId).OnDelete(DeleteBehavior.SetNull);

        // No screen adds units, so the database starts with the common ones.
        modelBuilder.Entity<UnitOfMeasurement>().HasData(
            new UnitOfMeasurement { Id = 1, Name = "Pieces", ShortName = "PCS" },
            new UnitOfMeasurement { Id = 2, Name = "Numbers", ShortName = "NOS" },
            new UnitOfMeasurement { Id = 3, Name = "Kilograms", ShortName = "KGS" },
            new UnitOfMeasurement { Id = 4, Name = "Grams", ShortName = "GMS" },
            new UnitOfMeasurement { Id = 5, Name = "Litres", ShortName = "LTR" },
            new UnitOfMeasurement { Id = 6, Name = "Metres", ShortName = "MTR" },
            new UnitOfMeasurement { Id = 7, Name = "Boxes", ShortName = "BOX" },
            new UnitOfMeasurement { Id = 8, Name = "Dozens", ShortName = "DOZ" });
    }
}
