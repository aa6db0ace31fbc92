/*
 * Storage for compilation orders: insert, fetch one by id or all, remove one by id, clear the
 * table.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Compilations.Models.Dao;

public interface ICompilationDao
{
   void Insert(ICompilationOrder data);

   ICompilationOrder Get(int id);

   IList<ICompilationOrder> GetList();

   void ClearTable();

   void Remove(int id);
}
