namespace PwdiProjectPresentation.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using PwdiProject;

    public class EnumRoleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Role)
                switch ((Role)value)
                {
                    case Role.Architect:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Architect;
                    case Role.BuildingSurveyor:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Building_Surveyor;
                    case Role.CivilEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Civil_Engineer;
                    case Role.Client:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Client;
                    case Role.Contractor:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Contractor;
                    case Role.DrainageHighwaysEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Drainage_Highways_Engineer;
                    case Role.ElectricalEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Electrical_Engineer;
                    case Role.FacilitiesManager:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Facilities_Manager;
                    case Role.General:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_General;
                    case Role.GeographicalAndLandSurveyor:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Geographical_and_Land_Surveyor;
                    case Role.HeatingAndVentilationDesigner:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Heating_and_Ventilation_Designer;
                    case Role.InteriorDesigner:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Interior_Designer;
                    case Role.LandscapeArchitect:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Landscape_Architect;
                    case Role.MechanicalEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Mechanical_Engineer;
                    case Role.PublicHealthEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Public_Health_Engineer;
                    case Role.QuantitySurveyor:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Quantity_Surveyor;
                    case Role.SpecialistDesigner:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Specialist_Designer;
                    case Role.StructuralEngineer:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Structural_Engineer;
                    case Role.Subcontractor:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Subcontractor;
                    case Role.TownAndCountryPlanner:
                        return LocalizedStrings.EnumRoleToStringConverter_Convert_Town_and_Country_Planner;
                }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static EnumRoleToStringConverter _instance = new EnumRoleToStringConverter();

        public static string GetName(object role)
        {
            return _instance.Convert(role, null, null, null) as string;
        }
    }
}
