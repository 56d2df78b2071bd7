/*
 * Wraps the Outlook Categories collection. The constructor wraps each existing Category once, and
 * Add creates the category in Outlook and appends its wrapper. Enumeration therefore shows that
 * snapshot plus the categories added through this instance.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    sealed class CategoriesAbstraction : ICategoriesAbstraction
    {
        private readonly Categories _categories;
        /// <summary>
        /// Filled only in the constructor and by Add. Categories that are added or removed in
        /// Outlook by other means are not reflected here.
        /// </summary>
        private readonly IList<ICategoryAbstraction> _categoryAbstractions = new List<ICategoryAbstraction>();

        private CategoriesAbstraction(Categories categories)
        {
            _categories = categories;

            foreach (Category category in _categories)
            {
                _categoryAbstractions.Add(CategoryAbstraction.CreateFromCategory(category));
            }
        }

        public static CategoriesAbstraction CreateFromCategories(Categories categories)
        {
            return new CategoriesAbstraction(categories);
        }

        public ICategoryAbstraction Add(string name, object color, object shortcutKey)
        {
            var result = CategoryAbstraction.CreateFromCategory(_categories.Add(name, color, shortcutKey));
            _categoryAbstractions.Add(result);
            return result;
        }

        public IEnumerator<ICategoryAbstraction> GetEnumerator()
        {
            return _categoryAbstractions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
