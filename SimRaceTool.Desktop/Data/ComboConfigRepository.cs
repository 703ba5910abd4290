/*
 * Reads and writes ComboConfigModel rows through the shared SqlSugar client, selecting configs by
 * the three device pids together, by name, or by a cid that can sit in any of the motor, wheel or
 * pedals slots. Insert writes the database-generated identity back into the passed entity, so
 * entity.Id is usable right after the call.
 */
using SimRaceTool.Desktop.Models;
using SqlSugar;

namespace SimRaceTool.Desktop.Data
{
    internal class ComboConfigRepository
    {
        /// <summary>
        /// Read from DatabaseHelper on every access, so each query uses whatever client
        /// DatabaseHelper holds at that moment.
        /// </summary>
        private SqlSugarClient Db => DatabaseHelper.Db;

        public List<ComboConfigModel> GetAll(int motorPid, int wheelPid, int pedalsPid)
        {
            return Db.Queryable<ComboConfigModel>().Where(it => it.MotorPid == motorPid && it.WheelPid == wheelPid && it.PedalsPid == pedalsPid).ToList();
        }

        public List<ComboConfigModel> GetAll(string name)
        {
            return Db.Queryable<ComboConfigModel>().Where(it => it.Name.Equals(name)).ToList();
        }

        /// <summary>
        /// A config matches if the cid is in any of its three slots; a config holding the cid in
        /// two slots still comes back once.
        /// </summary>
        public List<ComboConfigModel> GetAll(int cid)
        {
            return Db.Queryable<ComboConfigModel>().Where(it => it.MotorCid == cid || it.WheelCid == cid || it.PedalsCid == cid).ToList();
        }

        public ComboConfigModel Get(int id)
        {
            return Db.Queryable<ComboConfigModel>().Where(it => it.Id == id).First();
        }

        public void Insert(ComboConfigModel entity)
        {
            Db.Insertable(entity).ExecuteCommandIdentityIntoEntity();
        }

        public void Update(ComboConfigModel entity)
        {
            Db.Updateable(entity).ExecuteCommand();
        }

        public void Delete(int id)
        {
            Db.Deleteable<ComboConfigModel>().Where(it => it.Id == id).ExecuteCommand();
        }
    }
}
