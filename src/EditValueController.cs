/*
 * Passes symbol, text and validation requests for the value editor through to a RAPID Module or
 * its Task. When built from a RapidProgram it also keeps that program, and text replacement then
 * goes through the program instead of the module.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;
using DRAVEVIO.Robotics.Paint.Clients.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class EditValueController
    {
        #region fields
        private Module _module;
        private RapidProgram _rapidProgram;
        #endregion


        #region constructors
        /// <summary>
        /// Leaves the program unset, so ReplaceTextInRange edits the module directly.
        /// </summary>
        public EditValueController(Module module)
        {
            _module = module;
        }

        public EditValueController(RapidProgram rapidProgram)
        {
            _rapidProgram = rapidProgram;
            _module = rapidProgram.Module;
        }
        #endregion

        #region properties
        public Module Module
        {
            get { return _module; }
        }

        internal RobotCommunicationProtocol RCP 
        {
            get { return _module.RCP; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Only the module is swapped; a program given to the constructor stays and still handles
        /// ReplaceTextInRange.
        /// </summary>
        public void SetModule(Module module)
        {
            _module = module;
        }

        internal RobSymbolBase GetSymbol(TextPosition textPosition)
        {
            return Module.GetSymbol(textPosition);
        }

        internal List<RobSymbolBase> GetRobSymbolsFromRegExp(string url, string pattern)
        {
            return Module.Task.GetRobSymbolsFromRegExp(url, pattern);

        }

      internal string GetText(TextRange textRange)
      {
        // The range goes by ref on the local parameter, so the caller's own variable is never
        // reassigned.
        return Module.GetText(ref textRange); 
      }


      internal RobSymbolBase GetSymbolPropertiesFromBase(string url)
      {
        return Module.Task.GetSymbolPropertiesFromBase(url);
      }


      /// <summary>
      /// The status code is returned; the result text comes back through the out parameter.
      /// </summary>
      internal uint ValidateData(string url, string dataType, string value, out string result)
      {
        return Module.ValidateData(url, dataType, value, out result);
      }

      internal TextRange[] GetSymbolDecl(string symbolUrl)
      {
        return Module.GetSymbolDecl(symbolUrl);
      }

      internal uint ReplaceTextInRange(TextRange textRange, string text)
      {
        // With no program, the module is edited directly with an undecided query mode and the
        // change count is dropped.
        if (_rapidProgram != null)
        {
          return _rapidProgram.ReplaceTextInRange(textRange, text);
        }
        else
        {
          ulong changeCount = 0;
          return Module.Replace(textRange, text, RobQueryMode.Undecided, out changeCount);
        }
      }
        #endregion

    }

}
