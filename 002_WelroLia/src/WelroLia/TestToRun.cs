/*
 * Carries one test to run: its identifier, its name and a string-to-string dictionary.
 */
#pragma warning disable 0618

using System;
using System.Collections.Generic;

namespace WelroLia
{
    public class TestToRun
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> dictionary;
    }
}
