/*
 * Links game objects into undirected groups in which one node is root and every other member's
 * transform is parented directly under it, so a group moves as a single hierarchy. Links are kept
 * on both sides in connectedNodes. SetRoot pushes a root through a whole group. FloodVisitedState
 * marks what a root still reaches, so when a link or node is removed, the side it no longer
 * reaches gets a root of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Deforma {
    public class DeformaNode : MonoBehaviour {
        /// <summary>
        /// Set one in the inspector to link or unlink that node; OnValidate does it and then clears
        /// the field.
        /// </summary>
        public DeformaNode connectThis, disconnectThis;
        public List<DeformaNode> connectedNodes;
        [System.NonSerialized]
        public DeformaNode root;
        bool visited;

        void OnValidate() {
            if(connectThis) {
                Connect(connectThis);
                connectThis = null;
            }
            if(disconnectThis) {
                Disconnect(disconnectThis);
                disconnectThis = null;
            }
        }

        void Awake() {
            foreach(var node in connectedNodes) {
                if(node && !node.connectedNodes.Contains(this)) {
                    node.connectedNodes.Add(this);
                }
            }
            if(!root) SetRoot(this);
        }

        void OnDestroy() {
            foreach(var node in connectedNodes) {
                node.connectedNodes.Remove(this);
            }
            // Each neighbour still holding the destroyed root becomes root of its part. SetRoot
            // spreads that at once, so later neighbours in the same part no longer match and are
            // skipped.
            if(root == this) {
                foreach(var node in connectedNodes) {
                    if(node.root == root) {
                        node.SetRoot(node);
                    }
                }
            }
            else {
                // This node is already gone from its neighbours' lists, so the flood from root
                // cannot pass through it; neighbours left unmarked were cut off.
                root.FloodVisitedState(true);
                foreach(var node in connectedNodes) {
                    if(!node.visited && node.root == root) {
                        node.SetRoot(node);
                    }
                }
                root.FloodVisitedState(false);
            }
        }
        
        public void Connect(DeformaNode other) {
            connectedNodes.Add(other);
            other.connectedNodes.Add(this);

            if(Application.isPlaying)
                other.SetRoot(root);
        }
        
        public void Disconnect(DeformaNode other) {
            connectedNodes.Remove(other);
            other.connectedNodes.Remove(this);
            
            var thisRoot = root;
            thisRoot.FloodVisitedState(true);

            // Example: chain A-B-C rooted at A, and B unlinks C: the flood from A reaches A and B,
            // so only C becomes a root.
            if(!visited)
                SetRoot(this);
            if(!other.visited)
                other.SetRoot(other);

            thisRoot.FloodVisitedState(false);
        }

        public void SetRoot(DeformaNode newRoot) {
            // Stops the recursion once a node already has this root, which also ends it on cycles.
            if(newRoot == root)
                return;

            root = newRoot;

            if(root == this) {
                // Lifts a new root out of any ancestor that is itself a node, so groups never
                // nest.
                for(var node = transform.parent; node != null; node = node.parent) {
                    if(node.GetComponent<DeformaNode>()) {
                        transform.parent = node.parent;
                    }
                }
            }
            else {
                transform.parent = root.transform;
            }

            foreach(var node in connectedNodes) {
                node.SetRoot(root);
            }
        }

        void FloodVisitedState(bool state) {
            // Returning on an unchanged flag keeps cycles from recursing forever; callers flood
            // true and then false so every flag ends clear.
            if(visited == state) return;
            visited = state;
            foreach(var node in connectedNodes) {
                node.FloodVisitedState(state);
            }
        }
    }
}
