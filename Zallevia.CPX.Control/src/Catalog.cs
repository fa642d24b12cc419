using Zallevia.CPX.IniParser;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// responsible for creating a hierarchical structure that represents the catalog started
    /// from class instances down to module instances
    /// </summary>
    public class Catalog
    {

        /// <summary>
        /// returns the module list in a dictionary. each key respresents the module class tilte
        /// </summary>
        public Dictionary<string, List<ModuleInstance>> ModulLists { get; private set; }

        /// <summary>
        /// constructor of the catalog class. initializes all classes and modules
        /// </summary>
        /// <param name="system"></param>
        public Catalog(CPXSystem system)
        {
            var modInstanceFactory = new ModuleInstanceFactory(system);

            this.ModulLists = new Dictionary<string, List<ModuleInstance>>();
            // Sorted by type name. Each class list keeps this order because it is filtered from
            // the all-modules list.
            var modules = system.IniParser.Modules.ToList().OrderBy(m => m.Type.ToString());
            // With no modules the dictionary stays empty, without even the all-modules entry.
            if (!modules.Any()) return;
            string allCategoriesName = Resources.CpxStrings.CatalogCategoryFilterAll;
            this.ModulLists.Add(allCategoriesName, new List<ModuleInstance>());
            foreach (var module in modules)
            {
                this.ModulLists[allCategoriesName].Add(modInstanceFactory.CreateInstance(module));
            }

            foreach (var cpxClass in system.IniParser.Catalog.Classes)
            {
                string catName = cpxClass.Name.ToString();
                var modInstances = this.ModulLists[allCategoriesName].Where(md =>{
                    // Start and Stop are both inclusive. A module whose ClassID falls in several
                    // ranges is listed under each of them.
                    return md.CPXIniModule.ClassID >= cpxClass.Start && md.CPXIniModule.ClassID <= cpxClass.Stop;
                }).ToList();
                
                if (!modInstances.Any())
                    continue;
                // Dictionary.Add throws if two classes share a name or a class name equals the
                // all-modules title.
                this.ModulLists.Add(catName, modInstances);
            }
        }

    }
}
