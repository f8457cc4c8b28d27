/*
 * Holds the four fields of an account registration form as plain settable strings, with no
 * validation.
 */
using System;

namespace FileSearch.App.BL.Model
{
    class RegistroModel
    {
        public String ConfirmPassword { get; set; }
        public String Email { get; set; }
        public String Password { get; set; }
        public String UserName { get; set; }
    }
}
