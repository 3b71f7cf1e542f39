/*
 * Defines commands that each emit one script call on a decision model tree control, addressed
 * through a client alias. The shared base keeps the control id and an originating node id. That id
 * means the edited or deleted node, the new parent for moves and adds, the audited node, or 0 for
 * search results. SetClientAlias must run before Render, because every call is prefixed with that
 * alias.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.Logging;
using Welririx.Core.DecisionModel;

namespace Welririx.UI.Web.Controls
{
    public abstract class CmdDecisionModelCommand : Command, IControlCommand
    {
        /// <summary>
        /// Null until SetClientAlias is called. string.Format writes a null alias as an empty
        /// string, which leaves the call without a target.
        /// </summary>
        protected string m_sClientAlias;
        protected readonly string m_sControlId;
        protected readonly int m_iOriginatingNodeId;

        protected CmdDecisionModelCommand(string sControlId, int iOriginatingNodeId)
            : base()
        {
            m_sControlId = sControlId;
            m_iOriginatingNodeId = iOriginatingNodeId;
        }

        string IControlCommand.ControlClientId
        {
            get { return m_sControlId; }
        }

        void IControlCommand.SetClientAlias(string alias)
        {
            m_sClientAlias = alias;
        }

        /// <summary>
        /// These commands are never placed in the navigation bar.
        /// </summary>
        bool IControlCommand.IsInNavigationBar
        {
            get { return false; }
        }
    }

    public class CmdDecisionModelEditNode : CmdDecisionModelCommand
    {
        private string m_sDisplayText;
        public CmdDecisionModelEditNode(string sControlId, int iNodeId, string sDisplayText)
            : base(sControlId, iNodeId)
        {
            m_sDisplayText = sDisplayText;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The display text is quoted, while the node id is written as a plain integer.
            writer.WriteLine("{0}.editNode({1}, {2});", m_sClientAlias, m_iOriginatingNodeId, JSUtils.Quote(m_sDisplayText));
        }
    }


    public class CmdDecisionModelDeleteNode : CmdDecisionModelCommand
    {
        public CmdDecisionModelDeleteNode(string sControlId, int iNodeId)
            : base(sControlId, iNodeId)
        {

        }
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("{0}.deleteNode({1});", m_sClientAlias, m_iOriginatingNodeId);
        }
    }

    /// <summary>
    /// Allows the programmer to specify a list of itemIds that are the result of a search.
    /// DecisionModel.js will expand the DM Tree and visually highlight the nodes that are in the list of <paramref name="matchingIds"/>.
    /// </summary>
    public class CmdDecisionModelSearchResults : CmdDecisionModelCommand
    {
        private IEnumerable<int> _MatchingIds;

        public CmdDecisionModelSearchResults(string sControlId, IEnumerable<int> matchingIds)
            : base(sControlId, 0)
        {
            // The sequence is stored as given and enumerated only at Render, so its contents at
            // that moment are what get sent.
            _MatchingIds = matchingIds;
        }

        /// <summary>
        /// The cast makes this forward to the IEnumerable constructor instead of binding back to
        /// this params overload.
        /// </summary>
        [Obsolete("For testing use only")]
        public CmdDecisionModelSearchResults(string sControlId, params int[] matchingIds)
            : this(sControlId, (IEnumerable<int>)matchingIds)
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("{0}.setSearchResults([", m_sClientAlias);

            // The flag turns true once the first id has been written, and every later id is
            // preceded by a comma. For ids 3 and 7 the output is setSearchResults([3,7]);
            var isFirst = false;

            foreach (var matchingId in _MatchingIds)
            {
                if (isFirst == false)
                {
                    isFirst = true;
                }
                else
                {
                    writer.Write(",");
                }

                writer.Write("{0}", matchingId);
            }
            writer.WriteLine("]);");
        }
    }

    public class CmdDecisionModelMoveNode : CmdDecisionModelCommand
    {
        private int m_iMovingNodeId;
        private int m_iInsertIndex;
        public CmdDecisionModelMoveNode(string sControlId, int iMovingNodeId, int iNewParentNodeId, int insertIndex)
            : base(sControlId, iNewParentNodeId)
        {
            m_iInsertIndex = insertIndex;
            m_iMovingNodeId = iMovingNodeId;
        }
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("{0}.moveNode({1}, {2}, {3});",
                m_sClientAlias, m_iMovingNodeId, m_iOriginatingNodeId, m_iInsertIndex);
        }
    }

    public class CmdDecisionModelAddNode : CmdDecisionModelCommand
    {
        private DecisionModelNodeCollection m_oItems;

        /// <summary>
        /// Chains to the three-argument constructor, which creates the collection before the child
        /// is added.
        /// </summary>
        public CmdDecisionModelAddNode(string sControlId, int iParentNodeId, DecisionModelNode child, int insertIndex)
            : this(sControlId, iParentNodeId, insertIndex)
        {
            m_oItems.Add(child);
        }

        /// <summary>
        /// Both constructors pass through the one that assigns insertIndex, so this initial -1 is
        /// always replaced. Afterwards only subclasses can change it, through InsertIndex.
        /// </summary>
        private int m_iInsertIndex = -1;
        public CmdDecisionModelAddNode(string sControlId, int iParentNodeId, int insertIndex)
            : base(sControlId, iParentNodeId)
        {
            this.m_oItems = new DecisionModelNodeCollection();
            m_iInsertIndex = insertIndex;
        }

        protected DecisionModelNodeCollection Items
        {
            get { return m_oItems; }
        }

        protected int InsertIndex
        {
            get { return m_iInsertIndex; }
            set { m_iInsertIndex = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The collected nodes are serialized together with the parent node id they are being
            // added under.
            string sItems = m_oItems.ToJavascript(m_iOriginatingNodeId);

            writer.WriteLine("{0}.addNodes({1},{2});", m_sClientAlias, sItems, this.m_iInsertIndex);
        }
    }

    public class CmdDecisionModelDebugAuditSync : CmdDecisionModelCommand
    {
        private DecisionModelNode _Node;

        /// <summary>
        /// Synchronize the passed nodes with the nodes in the tree control.
        /// </summary>
        /// <param name="auditNode"></param>
        public CmdDecisionModelDebugAuditSync(string sControlId, DecisionModelNode auditNode)
            : base(sControlId, auditNode.NodeId)
        {
            _Node = auditNode;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Only the audit node's children are sent, serialized relative to its own id.
            string families = _Node.Children.ToJavascript(_Node.NodeId);
            writer.WriteLine("{0}.auditSync({1});", this.m_sClientAlias, families);
        }
    }
}
