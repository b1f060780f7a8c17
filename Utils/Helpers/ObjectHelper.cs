using System;
using System.Linq.Expressions;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    public static class ObjectHelper
    {
        /// <summary>
        /// The bare name of the member the expression reads: () => this.UserSettings.TrayIfDisableFlash
        /// gives "TrayIfDisableFlash", as PropertyChanged reports it.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a member.", "propertyExpression");
            }
            return member.Member.Name;
        }
    }
}
