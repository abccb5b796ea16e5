/*
 * Entity Framework Core context for devices and activation records, making Device.ConcurrencyStamp
 * a concurrency token that each asynchronous save checks and renews.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Galralin.IdentityDevice.Devices;
using Microsoft.EntityFrameworkCore;

namespace Ixtetor.Galralin.IdentityDevice.EntityFrameworkCore;

public class IdentityDeviceDbContext : DbContext
{
    public IdentityDeviceDbContext(DbContextOptions<IdentityDeviceDbContext> options) : base(options)
    {
    }

    public DbSet<Device> Devices { get; set; }

    public DbSet<DeviceActivation> DeviceActivations { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Device>().Property(x => x.ConcurrencyStamp).IsConcurrencyToken();
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        foreach (var entry in ChangeTracker.Entries<Device>().Where(x => x.State is EntityState.Added or EntityState.Modified))
        {
            // The entity's current stamp, possibly from a client, becomes the original value the
            // update must match; a fresh 32-digit hex Guid then replaces it, so a writer still
            // holding the old stamp matches no row and fails.
            entry.Property(x => x.ConcurrencyStamp).OriginalValue = entry.Entity.ConcurrencyStamp;
            entry.Entity.ConcurrencyStamp = Guid.NewGuid().ToString("N");
        }
        return base.SaveChangesAsync(cancellationToken);
    }
}
