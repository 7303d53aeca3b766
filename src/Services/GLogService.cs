/*
 * Exposes the logging operations to the rest of the program by passing each call straight to the
 * IGLogRepository given at construction, adding no logic of its own; which storage is used depends
 * only on the repository passed in.
 */
using Melrinix.GLog.Models;
using Melrinix.GLog.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Melrinix.GLog.Utilities.Enums;

namespace Melrinix.GLog.Services
{
    public class GLogService : IGLogService
    {
        private readonly IGLogRepository _gLog;

        public GLogService(IGLogRepository gLog)
        {
            _gLog = gLog;
        }
        /// <summary>
        /// The database and text file repositories block until the removal finishes.
        /// </summary>
        public void Delete(long[] ids)
        {
            _gLog.Delete(ids);
        }

        public IGLog[] GetByLimit()
        {
            return _gLog.GetByLimit();
        }

        public IGLog GetDonglesNumberLog(int donglesNumber)
        {
            return _gLog.GetDonglesNumberLog(donglesNumber);
        }

        public IGLog GetScreenLog(double width, double height)
        {
            return _gLog.GetScreenLog(width, height);
        }

        public IGLog GetUsersLog(int usersCount)
        {
            return _gLog.GetUsersLog(usersCount);
        }

        /// <summary>
        /// The repository method is async void, so this returns before the error entry is built and
        /// stored.
        /// </summary>
        public void InserMelrinixError(Exception ex)
        {
            _gLog.InserMelrinixError(ex);
        }

        public void Insert(IGLog gLog)
        {
            _gLog.Insert(gLog);
        }

        /// <summary>
        /// Both InsertBulk overloads reach the same repository method, since an array is an
        /// IEnumerable.
        /// </summary>
        public void InsertBulk(IGLog[] gLogs)
        {
            _gLog.InsertBulk(gLogs);
        }

        public void InsertBulk(IEnumerable<IGLog> gLogs)
        {
            _gLog.InsertBulk(gLogs);
        }

        public void InsertFormClosed(string formName)
        {
            _gLog.InsertFormClosed(formName);
        }

        public void InsertFormOpenned(string formName)
        {
            _gLog.InsertFormOpenned(formName);
        }

        public void InsertInfoMessages(string name, string message)
        {
            _gLog.InsertInfoMessages(name, message);
        }

        public void LoginLog(int usersCount, double width, double height, int donglesNumber)
        {
            _gLog.LoginLog(usersCount, width, height, donglesNumber);
        }
        /// <summary>
        /// Returns the repository's task, so awaiting it waits for the whole upload loop.
        /// </summary>
        public Task Upload()
        {
            return _gLog.Upload();
        }
    }
}
