using SimRaceTool.Desktop.Models;
using SqlSugar;

namespace SimRaceTool.Desktop.Data
{
    /// <summary>
    /// Queries and changes component configurations (motor, wheel, pedals) through the shared
    /// DatabaseHelper.Db client.
    /// </summary>
    internal class ConfigRepository
    {
        private SqlSugarClient Db => DatabaseHelper.Db;

        public List<ConfigModel> GetAll(int type, int productId)
        {
            return Db.Queryable<ConfigModel>().Where(it => it.Type == type && it.ProductId == productId).ToList();
        }

        public List<ConfigModel> GetAll(int type, string name)
        {
            return Db.Queryable<ConfigModel>().Where(it => it.Type == type && it.Name.Equals(name)).ToList();
        }

        /// <summary>
        /// Null when no config has this id.
        /// </summary>
        public ConfigModel? Get(int id)
        {
            return Db.Queryable<ConfigModel>().Where(it => it.Id == id).First();
        }

        public void Insert(ConfigModel entity)
        {
            // The generated identity is written back into entity.Id.
            Db.Insertable(entity).ExecuteCommandIdentityIntoEntity();
        }

        public void Update(ConfigModel entity)
        {
            Db.Updateable(entity).ExecuteCommand();
        }

        /// <summary>
        /// Deletes the config off the calling thread, and clears its id from the combos that use
        /// it, which then show as broken (a 0 part id). result gets 0 when done, on that thread.
        /// </summary>
        public void Delete(int id, Action<int> result)
        {
            Task.Run(() =>
            {
                Db.Deleteable<ConfigModel>().Where(it => it.Id == id).ExecuteCommand();
                var combos = new ComboConfigRepository();
                foreach (var combo in combos.GetAll(id))
                {
                    if (combo.MotorCid == id) combo.MotorCid = 0;
                    if (combo.WheelCid == id) combo.WheelCid = 0;
                    if (combo.PedalsCid == id) combo.PedalsCid = 0;
                    combos.Update(combo);
                }
                result(0);
            });
        }
    }
}
