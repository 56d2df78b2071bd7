/*
 * Wraps a single Outlook Category and exposes only its Name, which is read from the underlying
 * Category on each access rather than stored.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    class CategoryAbstraction : ICategoryAbstraction
    {
        private readonly Category _category;

        private CategoryAbstraction(Category category)
        {
            _category = category;
        }

        public string Name => _category.Name;

        public static ICategoryAbstraction CreateFromCategory(Category category)
        {
            return new CategoryAbstraction(category);
        }
    }
}
