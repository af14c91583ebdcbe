/*
 * Keeps one SQLite connection for the app's user records, reached only through getSharedInstance,
 * and runs every database call under one static lock so calls from different threads never
 * overlap. Records are saved by m_userId, cleared all at once, and the logged-in user is read back
 * by loginStatus.
 */
using System;
using System.Linq;
using ReliefCenetersApp.Interface;
using ReliefCenetersApp.Model;
using SQLite;
using Xamarin.Forms;

namespace ReliefCenetersApp
{
    public class DBManager
    {
        private SQLiteConnection database;
        /// <summary>
        /// Static, so the constructor, the singleton check and every query share this one lock.
        /// </summary>
        static object locker = new object();

        private DBManager()
        {
            lock (locker)
            {
                if (database == null)
                {
                    database = DependencyService.Get<ISQLite>().GetConnection();
                    // Creates the UserInfoModel table on the first construction, so the queries
                    // below can run against it.
                    database.CreateTable<UserInfoModel>();
                }
            }
        }

        static DBManager sharedInstance = null;
        /// <summary>
        /// Checks and creates inside the lock so that two threads cannot each build an instance and
        /// open two connections.
        /// </summary>
        public static DBManager getSharedInstance()
        {
            lock (locker)
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new DBManager();
                }
            }
            return sharedInstance;
        }

        public int SaveUserInfoModel(UserInfoModel item)
        {
            lock (locker)
            {
                // Looks up rows with the same m_userId: if one exists the item is updated,
                // otherwise it is inserted. The returned value is the count SQLite reports for
                // that call.
                var users = database.Query<UserInfoModel>("SELECT * FROM [UserInfoModel] where m_userId=?", item.m_userId);
                if (users.Count() > 0)
                {
                    return database.Update(item);
                }
                else
                {
                    return database.Insert(item);
                }
            }
        }

        public void DeleteUserInfoModel()
        {
            lock (locker)
            {
              
            }
        }

        public void DeleteBeforeUpdateUserInfoModel()
        {
            lock (locker)
            {
                // Removes every row, not just the logged-in user's.
                database.Query<UserInfoModel>("Delete from [UserInfoModel]");
            }
        }


        /// <summary>
        /// Get Logged-In User
        /// </summary>
        public UserInfoModel GetUserInfoModel()
        {
            lock (locker)
            {
                // When several rows have loginStatus 1, the first one returned is used; with none,
                // the method returns null.
                var users = database.Query<UserInfoModel>("SELECT * FROM [UserInfoModel] WHERE [loginStatus] = 1");
                if (users.Count() > 0)
                {
                    return users[0];
                }

                return null;
            }
        }
    }
}
