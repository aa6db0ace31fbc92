/*
 * Stores translations and a hash per coId. The two Insert overloads write a CustomTranslation or a
 * hash, and the two Get overloads read them back.
 */
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Dao
{
    public interface ICustomTranslationDao
    {
        void Insert(int coId, CustomTranslation data);
        
        void Insert(int coId, string hash);
        
        CustomTranslation Get(int coId, string name);
        
        string Get(int coId);

        void ClearTable();
        
        void RemoveAll(int coId);
    }
}
