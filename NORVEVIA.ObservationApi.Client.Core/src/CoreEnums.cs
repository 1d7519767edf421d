/*
 * Shared constants and small contracts for the client core: text names of property types, sort,
 * filter and view-mode enums, a DbContext factory with an optional photo-delete callback, and a
 * one-method message dialog.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class PropertyTypeConstants
    {
        public const string Integer = "integer";
        public const string String = "string";
        public const string Decimal = "decimal";
        public const string Boolean = "boolean";
        public const string Datetime = "datetime";
        public const string Codetablevalue = "codetablevalue";
    }

    public enum SortOrder
    {
        Ascending,
        Descending,
        /// <summary>
        /// Default is -1 and HasPhoto and NoPhoto start at 2, so Ascending (0) and Descending (1)
        /// keep their implicit values without a clash.
        /// </summary>
        Default = -1,
        HasPhoto = 2,
        NoPhoto = 3
    }

    public enum SubitemSortOrder
    {
        HasSubitems,
        NoSubitems,
        Default = -1
    }

    public enum ItemRefinement
    {
        Items,
        Subitems,
        Both
    }

    public enum ObservationSortViewType
    {
        Items,
        Subitems
    }

    public enum PropertiesViewMode
    {
        Items,
        Subitems, 
        Overview
    }

    public enum ObserveViewType
    {
        Sheet,
        Grid
    }

    public interface IDbContextFactory
    {
        Database.DbContext Create();
        Database.DbContext Create(Action<Models.Photo> deletePhotosFunction);
    }

    public interface IRefineDialog
    {
        void ShowMessageToUser(string title, string message, string buttonText);
    }
}
