/*
 * Accesses download records through the context's DownloadSet, which is looked up by type on every
 * call. TryAdd inserts or updates by product id and full name, and state queries load the whole
 * table and filter it in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.EvlaRia.Storage
{
    public class DownloadRepository
    {
        private readonly InstallationContext context;

        public DownloadRepository(InstallationContext context)
        {
            this.context = context;
        }

        public DownloadSet Set
        {
            get
            {
                return context.DataSets.OfType<DownloadSet>().FirstOrDefault();
            }
        }

        public int MaxId => Set.QueryMaxId();

        public bool Add(DownloadEntity entity)
        {
            return Set.Add(entity);
        }

        public bool TryAdd(DownloadEntity entity, out int id)
        {
            // A row counts as a match when both ProductId and FullName are equal, ignoring case.
            var model = Set.All.FirstOrDefault(d => d.ProductId.Equals(entity.ProductId, StringComparison.OrdinalIgnoreCase) && d.FullName.Equals(entity.FullName, StringComparison.OrdinalIgnoreCase));
            if (model != null)
            {
                // The existing key is copied onto the entity so that Update targets that row.
                entity.Id = model.Id;
                id = model.Id;
                return Update(entity);
            }

            var result = Set.Add(entity);
            // The id is read as the table's largest Id after the insert, which is the key just
            // assigned if no other insert ran in between.
            id = MaxId;
            return result;
        }

        public bool Remove(int id)
        {
            // The id is an int, so quoting it still compares against the integer key.
            return Set.ExecuteNonQuery($"DELETE FROM {Set.Name} WHERE id='{id}'") >= 1;
        }

        public bool Update(DownloadEntity entity)
        {
            return Set.Update(entity);
        }

        public bool UpdateState(int id, int state)
        {
            var sql = $"UPDATE {Set.Name} SET State = {state} WHERE id = {id};";
            return Set.ExecuteNonQuery(sql) >= 1;
        }

        public IList<DownloadEntity> GetAllDisplayed()
        {
            // Returns records in any of four states: Installed, Installing, Downloading and
            // Installing_Localy.
            return Set.All.Where(d => d.State == (int)DownloadState.Installed ||
            d.State == (int)DownloadState.Installing ||
            d.State == (int)DownloadState.Downloading ||
            d.State == (int)DownloadState.Installing_Localy).ToList();
        }

        public IList<DownloadEntity> GetAllDownloading()
        {
            return Set.All.Where(d => d.State == (int)DownloadState.Downloading).ToList();
        }

        public IList<DownloadEntity> GetAll()
        {
            return Set.All;
        }
    }
}
