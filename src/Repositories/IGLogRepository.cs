/*
 * Declares storage operations for log records: inserting single, bulk, error, form and info
 * entries, deleting by id, building login-related records, reading a limited batch, and an
 * asynchronous upload.
 */
using System;
using Melrinix.GLog.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.GLog.Repositories
{
    public interface IGLogRepository
    {
        void Insert(IGLog gLog);
        void InsertBulk(IEnumerable<IGLog> gLogs);
        void InserMelrinixError(Exception ex);
        void InsertFormOpenned(string formName);
        void InsertFormClosed(string formName);
        void InsertInfoMessages(string name, string message);
        void Delete(long[] ids);
        /// <summary>
        /// Takes user count, screen size and dongle count together; each of the three Get...Log
        /// methods below takes one of these values and returns one record.
        /// </summary>
        void LoginLog(int usersCount, double width, double height, int donglesNumber);
        IGLog GetScreenLog(double width, double height);
        IGLog GetUsersLog(int usersCount);
        IGLog GetDonglesNumberLog(int donglesNumber);
        IGLog[] GetByLimit();
        Task Upload();
    }
}
