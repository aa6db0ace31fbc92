/*
 * Storage for CoReport records: insert one, get one by alias, clear all.
 */
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Models.Dao;

public interface ICoReportDao
{
   void Clear();

   CoReport Get(string alias);

   void Insert(CoReport data);
}
