// Namespaces the BrabeMex files import and take nothing from.
namespace MM { }
namespace MM.Forms { }
namespace MM.Forms.Menus { }
